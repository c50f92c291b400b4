/*
 * Keeps the materials section of a contrast production record in step with the database and
 * filters keyboard input for the form's fields. Two sync methods load the stored rows for
 * `IdRegistroProduccion`, then update, delete or insert rows by key so that the stored rows match
 * the edited list. Two register methods turn the flat material fields of `datosProduccion` into
 * models, save them through `myRepository`, and record the outcome in the shared `StateAdd` flag
 * and the `StateText` message. The worker completion handler reads `StateAdd`, `StateEdit` and
 * `StateText` to decide between closing the window and showing an error. Key handlers accept or
 * swallow keystrokes and use `State_escape` to tell the lost-focus handlers that a field was
 * cleared with Escape, and the remaining helpers check numeric text and edit string arrays.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Data;
using System.Collections.Generic;
using SyteZo.Models;
using SyteZo.Repositories;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Makes the stored installed-material rows match the given list, keyed by MaterialId. For
        /// example, with an incoming list of ids [5, 7, 5] and stored ids [7, 9], the list is
        /// reduced to [5, 7], row 7 is updated, row 9 is deleted and row 5 is inserted. Reassigning
        /// the parameter changes only the local reference, so the caller's collection keeps its
        /// duplicates.
        /// </summary>
        public void SincronizarMaterialesUtilizados(ObservableCollection<DigitationContrasteModel> _MaterialesInstalados)
        {
            // A fresh repository replaces the shared field, so the register methods that later use
            // myRepository also get this instance.
            myRepository = new DigitationContrasteRepository();
            // The stored rows become the baseline for the comparison; ToDictionary below throws
            // ArgumentException if two stored rows share a MaterialId.
            ObservableCollection<DigitationContrasteModel> existingItemsFromDb = myRepository.GetByMaterialesUtilizados(IdRegistroProduccion);

            // Duplicates in the incoming list are reduced to the first row for each MaterialId,
            // because ToDictionary would throw on a repeated key; any later rows with the same id
            // are dropped without being saved.
            _MaterialesInstalados = new ObservableCollection<DigitationContrasteModel>(
            _MaterialesInstalados
                .GroupBy(m => m.MaterialId)  // Agrupamos por MaterialId
                .Select(g => g.First())                       // Tomamos el primer registro de cada grupo
            );

            // Both sides are keyed by MaterialId, so the set operations below work on ids alone
            // and the dictionaries give back the full model for each id.
            var currentItemDictionary = _MaterialesInstalados.ToDictionary(m => m.MaterialId, m => m);
            var originalItemDictionary = existingItemsFromDb.ToDictionary(m => m.MaterialId, m => m);

            // Console-only trace of the deduplicated list; it has no effect on what gets saved.
            Console.WriteLine("MaterialIds únicos en _MaterialesInstalados:");
            foreach (var item in _MaterialesInstalados)
            {
                Console.WriteLine($"IdRegistroProduccion: {item.IdProduccion}");
                Console.WriteLine($"MaterialId: {item.MaterialId}");
                Console.WriteLine($"MaterialCantidad: {item.MaterialCantidad}");
                Console.WriteLine(@"MaterialTipo: " + item.MaterialTipo);
                Console.WriteLine(@"-----------------:");
            }

            // UPDATE: Encontrar los IDs que están en ambos diccionarios
            Console.WriteLine("IDs a actualizar:");
            // Ids present on both sides are updated, and the incoming model's values are the ones
            // written.
            var commonIds = currentItemDictionary.Keys.Intersect(originalItemDictionary.Keys).ToList();

            if (commonIds.Count > 0)
            {
                foreach (var id in commonIds)
                {
                    Console.WriteLine($"ID: {id}");
                    var idxItem = currentItemDictionary[id];
                    myRepository.EditMaterialUtilizado(idxItem);
                }
            }

            // DELETE: Encontrar los IDs que están en la base de datos pero no en la lista actual
            Console.WriteLine("\nIDs a eliminar:");
            // Ids that are stored but absent from the incoming list are deleted by production id
            // plus MaterialId.
            var missingIds = originalItemDictionary.Keys.Except(currentItemDictionary.Keys).ToList();

            if (missingIds.Count > 0)
            {
                foreach (var id in missingIds)
                {
                    Console.WriteLine($"ID: {id}");
                    myRepository.DeleteMaterialUtilizado(IdRegistroProduccion, id);
                }
            }

            // INSERT: Encontrar los IDs que están en la lista actual pero no en la base de datos
            Console.WriteLine("\nIDs a agregar:");
            // Ids that are in the incoming list but not stored are inserted using the incoming
            // model. The three id sets are disjoint, so no id is both updated and inserted.
            var newIds = currentItemDictionary.Keys.Except(originalItemDictionary.Keys).ToList();

            if (newIds.Count > 0)
            {
                foreach (var id in newIds)
                {
                    Console.WriteLine($"ID: {id}");
                    // Obtener los elementos del diccionario que se agregaron
                    var materialVal = currentItemDictionary[id];
                    Console.WriteLine(materialVal.ToString());
                    myRepository.AddMaterialesUtilizados(materialVal);
                }
            }
        }

        /// <summary>
        /// Same update, delete and insert reconciliation as the installed-materials sync, but for
        /// recovered materials and keyed by SubcategoriaId instead of MaterialId. For example, with
        /// incoming [2, 3] and stored [3], subcategory 3 is updated and 2 is inserted.
        /// </summary>
        public void SincronizarMaterialesRecuperados(ObservableCollection<DigitationContrasteModel> _MaterialesRecuperados)
        {
            myRepository = new DigitationContrasteRepository();
            // Loads the stored recovered rows for the current production; two stored rows with the
            // same SubcategoriaId make ToDictionary below throw.
            ObservableCollection<DigitationContrasteModel> existingItemsFromDb = myRepository.GetByMaterialesRecuperados(IdRegistroProduccion);

            // Keeps only the first incoming row for each SubcategoriaId; the other rows for that
            // subcategory are discarded.
            _MaterialesRecuperados = new ObservableCollection<DigitationContrasteModel>(
            _MaterialesRecuperados
                .GroupBy(m => m.SubcategoriaId)  // Agrupamos por SubcategoriaId
                .Select(g => g.First())                       // Tomamos el primer registro de cada grupo
            );

            var currentItemDictionary = _MaterialesRecuperados.ToDictionary(m => m.SubcategoriaId, m => m);
            var originalItemDictionary = existingItemsFromDb.ToDictionary(m => m.SubcategoriaId, m => m);

            // UPDATE: Encontrar los IDs que están en ambos diccionarios
            Console.WriteLine("IDs a actualizar:");
            var commonIds = currentItemDictionary.Keys.Intersect(originalItemDictionary.Keys).ToList();

            if (commonIds.Count > 0)
            {
                foreach (var id in commonIds)
                {
                    Console.WriteLine($"ID: {id}");
                    var idxItem = currentItemDictionary[id];
                    // Updates overwrite the stored row with the incoming model for that
                    // subcategory.
                    myRepository.EditMaterialRecuperado(idxItem);
                }
            }

            // DELETE: Encontrar los IDs que están en la base de datos pero no en la lista actual
            Console.WriteLine("\nIDs a eliminar:");
            // Stored subcategories missing from the edited list are deleted by production id and
            // subcategory id.
            var missingIds = originalItemDictionary.Keys.Except(currentItemDictionary.Keys).ToList();

            if (missingIds.Count > 0)
            {
                foreach (var id in missingIds)
                {
                    Console.WriteLine($"ID: {id}");
                    myRepository.DeleteMaterialRecuperado(IdRegistroProduccion, id);
                }
            }

            // INSERT: Encontrar los IDs que están en la lista actual pero no en la base de datos
            Console.WriteLine("\nIDs a agregar:");
            var newIds = currentItemDictionary.Keys.Except(originalItemDictionary.Keys).ToList();

            if (newIds.Count > 0)
            {
                foreach (var id in newIds)
                {
                    Console.WriteLine($"ID: {id}");
                    // Obtener los elementos del diccionario que se agregaron
                    var materialVal = currentItemDictionary[id];
                    // New subcategories are inserted; unlike the installed sync, nothing about the
                    // model is logged here.
                    myRepository.AddMaterialesRecupero(materialVal);
                }
            }
        }

        /// <summary>
        /// Inserts the installed materials from the form's fields for a new production record. Each
        /// insert is then checked with ValidateAddMaterialUtilizado, and the result is recorded in
        /// StateAdd and StateText. This method uses the existing myRepository field and does not
        /// create one.
        /// </summary>
        private void RegistrarMateriales(int idProduccion)
        {
            // There are 23 (Id, cantidad, Tipo) tuples: 11 named materials and 12 generic slots.
            // Seven of the named materials have no type field and always send "0" as their type.
            var materiales = new List<(string Id, string cantidad, string Tipo)>
            {
                (datosProduccion.PdTornilloIdMaterialInstalado, datosProduccion.PdTornilloCantidadInstalado, "0"),
                (datosProduccion.PdAntirroboIdMaterialInstalado, datosProduccion.PdAntirroboCantidadInstalado, "0"),
                (datosProduccion.PdMicaIdMaterialInstalado, datosProduccion.PdMicaCantidadInstalado, "0"),
                (datosProduccion.PdRielIdMaterialInstalado, datosProduccion.PdRielCantidadInstalado, "0"),
                (datosProduccion.PdLozaIdMaterialInstalado, datosProduccion.PdLozaCantidadInstalado, datosProduccion.PdLozaTipoInstalado),
                (datosProduccion.PdFusibleIdMaterialInstalado, datosProduccion.PdFusibleCantidadInstalado, datosProduccion.PdFusibleTipoInstalado),
                (datosProduccion.PdCerraduraIdMaterialInstalado, datosProduccion.PdCerraduraCantidadInstalado, "0"),
                (datosProduccion.PdTableroIdMaterialInstalado, datosProduccion.PdTableroCantidadInstalado, "0"),
                (datosProduccion.PdConductorIdMaterialInstalado, datosProduccion.PdConductorCantidadInstalado, "0"),
                (datosProduccion.PdITMIdMaterialInstalado, datosProduccion.PdITMCantidadInstalado, datosProduccion.PdITMTipoInstalado),
                (datosProduccion.PdTapaIdMaterialInstalado, datosProduccion.PdTapaCantidadInstalado, datosProduccion.PdTapaTipoInstalado),
                (datosProduccion.PdMaterial01IdMaterialInstalado, datosProduccion.PdMaterial01CantidadInstalado, datosProduccion.PdMaterial01TipoInstalado),
                (datosProduccion.PdMaterial02IdMaterialInstalado, datosProduccion.PdMaterial02CantidadInstalado, datosProduccion.PdMaterial02TipoInstalado),
                (datosProduccion.PdMaterial03IdMaterialInstalado, datosProduccion.PdMaterial03CantidadInstalado, datosProduccion.PdMaterial03TipoInstalado),
                (datosProduccion.PdMaterial04IdMaterialInstalado, datosProduccion.PdMaterial04CantidadInstalado, datosProduccion.PdMaterial04TipoInstalado),
                (datosProduccion.PdMaterial05IdMaterialInstalado, datosProduccion.PdMaterial05CantidadInstalado, datosProduccion.PdMaterial05TipoInstalado),
                (datosProduccion.PdMaterial06IdMaterialInstalado, datosProduccion.PdMaterial06CantidadInstalado, datosProduccion.PdMaterial06TipoInstalado),
                (datosProduccion.PdMaterial07IdMaterialInstalado, datosProduccion.PdMaterial07CantidadInstalado, datosProduccion.PdMaterial07TipoInstalado),
                (datosProduccion.PdMaterial08IdMaterialInstalado, datosProduccion.PdMaterial08CantidadInstalado, datosProduccion.PdMaterial08TipoInstalado),
                (datosProduccion.PdMaterial09IdMaterialInstalado, datosProduccion.PdMaterial09CantidadInstalado, datosProduccion.PdMaterial09TipoInstalado),
                (datosProduccion.PdMaterial10IdMaterialInstalado, datosProduccion.PdMaterial10CantidadInstalado, datosProduccion.PdMaterial10TipoInstalado),
                (datosProduccion.PdMaterial11IdMaterialInstalado, datosProduccion.PdMaterial11CantidadInstalado, datosProduccion.PdMaterial11TipoInstalado),
                (datosProduccion.PdMaterial12IdMaterialInstalado, datosProduccion.PdMaterial12CantidadInstalado, datosProduccion.PdMaterial12TipoInstalado)
            };

            // Validar si hay al menos un material con datos antes de proceder
            if (!materiales.Any(m => !string.IsNullOrEmpty(m.Id)))
            {
                MessageBox.Show("⚠️ No hay materiales instalados para registrar.");
                return; // No hacer nada si no hay materiales
            }

            // StateAdd starts false and becomes true if at least one insert validates, so a single
            // saved material is enough to count as success. Failures are appended to StateText
            // rather than replacing it. The early return above skips this reset, leaving StateAdd
            // as it was.
            StateAdd = false;
            foreach (var material in materiales)
            {
                // Solo proceder si el campo de ID no está vacío
                if (!string.IsNullOrEmpty(material.Id))
                {
                    // int.Parse and double.Parse throw FormatException on non-numeric text. A row
                    // with an Id but an empty cantidad also throws, because double.Parse needs a
                    // value.
                    var modelo = new DigitationContrasteModel
                    {
                        IdProduccion = idProduccion,
                        MaterialId = int.Parse(material.Id),
                        MaterialCantidad = double.Parse(material.cantidad),
                        MaterialTipo = material.Tipo
                    };

                    Console.WriteLine(@"-----------------:");
                    Console.WriteLine(@"Instalando:");
                    Console.WriteLine($"IdRegistroProduccion: {modelo.IdProduccion}");
                    Console.WriteLine($"MaterialId: {modelo.MaterialId}");
                    Console.WriteLine($"MaterialCantidad: {modelo.MaterialCantidad}");
                    Console.WriteLine(@"MaterialTipo: " + modelo.MaterialTipo);
                    Console.WriteLine(@"-----------------:");

                    myRepository.AddMaterialesUtilizados(modelo);
                    // The check queries the repository again for this production and material id
                    // after the insert; it does not rely on a return value from
                    // AddMaterialesUtilizados.
                    if (myRepository.ValidateAddMaterialUtilizado(idProduccion, int.Parse(material.Id)))
                    {
                        StateAdd = true;
                    }
                    else
                    {
                        // Each failed material adds its own sentence, so several failures produce
                        // one long message shown by the completion handler.
                        StateText += "Material con id " + material.Id + " no se registró correctamente. Por favor verifique. ";
                    }
                }
            }

            // The success sentence is appended only when at least one material validated; partial
            // failures leave both the failure and success sentences in StateText.
            if (StateAdd)
            {
                StateText += "Datos de materiales instalados se guardaron con éxito.";
            }
        }

        /// <summary>
        /// Inserts the recovered materials for a new production record, one per filled subcategory,
        /// and updates StateAdd and StateText the same way as RegistrarMateriales.
        /// </summary>
        private void RegistrarMaterialesRecupero(int idProduccion)
        {
            // Only four kinds of material can be recovered here: Loza, Fusible, ITM and Tapa. A
            // row counts as filled when its subcategory text is non-empty.
            var materialesRecuperados = new List<(string subcategoriaIndex, string categoriaIndex, string nombre, string cantidad)>
            {
                (datosProduccion.PdLozaSubcategoriaRecupero, datosProduccion.PdLozaIndexRecupero, datosProduccion.PdLozaNombreRecupero, datosProduccion.PdLozaCantidadRecupero),
                (datosProduccion.PdFusibleSubcategoriaRecupero, datosProduccion.PdFusibleIndexRecupero, datosProduccion.PdFusibleNombreRecupero, datosProduccion.PdFusibleCantidadRecupero),
                (datosProduccion.PdITMSubcategoriaRecupero, datosProduccion.PdITMIndexRecupero, datosProduccion.PdITMNombreRecupero, datosProduccion.PdITMCantidadRecupero),
                (datosProduccion.PdTapaSubcategoriaRecupero, datosProduccion.PdTapaIndexRecupero, datosProduccion.PdTapaNombreRecupero, datosProduccion.PdTapaCantidadRecupero)
            };

            // Validar si hay al menos un material con datos antes de proceder
            if (!materialesRecuperados.Any(m => !string.IsNullOrEmpty(m.subcategoriaIndex)))
            {
                // Unlike the installed case, no message is shown, and StateAdd keeps whatever
                // value an earlier call left.
                return; // No hacer nada si no hay materiales
            }

            // This resets the shared StateAdd, so if it runs after RegistrarMateriales, the final
            // flag reflects only the recovered materials.
            StateAdd = false;
            foreach (var material in materialesRecuperados)
            {
                // Solo proceder si el campo de ID no está vacío
                if (!string.IsNullOrEmpty(material.subcategoriaIndex))
                {
                    // Recovered rows carry a subcategory, category index and name instead of a
                    // MaterialId and type. The subcategory and cantidad text must parse as int and
                    // double.
                    var modelo = new DigitationContrasteModel
                    {
                        IdProduccion = idProduccion,
                        SubcategoriaId = int.Parse(material.subcategoriaIndex),
                        MaterialIndex = material.categoriaIndex,
                        Material = material.nombre,
                        MaterialCantidad = double.Parse(material.cantidad),
                    };

                    myRepository.AddMaterialesRecupero(modelo);
                    // Validation looks the row up by production id and subcategory id, matching
                    // the key used by the recovered sync.
                    if (myRepository.ValidateAddMaterialRecupero(idProduccion, int.Parse(material.subcategoriaIndex)))
                    {
                        StateAdd = true;
                    }
                    else
                    {
                        StateText += "Material con id de subcategoria " + material.subcategoriaIndex + " no se registró correctamente. Por favor verifique. ";
                    }
                }
            }

            // Same rule as the installed case: a single validated recovered material is enough to
            // append the success text.
            if (StateAdd)
            {
                StateText += "Datos de materiales recuperados se guardaron con éxito.";
            }
        }
        /// <summary>
        /// Runs when the background save finishes. It closes the modal and this window when
        /// StateAdd or StateEdit is true, and otherwise shows StateText as an error.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The loading panel and both buttons are hidden before the outcome is checked, so they
            // stay collapsed on the error path as well.
            panelLoadingSave.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;
            // Either flag being true counts as success; the text in StateText is not shown in that
            // case.
            if (StateAdd || StateEdit)
            {
                _viewModal = _MainModalView.GetViewModal();
                _viewModal.close(null, null);
                this.Close();
            }
            else
            {
                // StateText holds every sentence the register methods appended during the save.
                MessageBox.Show(StateText, "Error");
            }
        }
        /// <summary>
        /// Accepts an optional leading minus, optional digits, an optional single dot and at least
        /// one trailing digit. For example, "-3", "3.5" and ".5" pass, while "3.", "1,5" and "-"
        /// fail. Null or empty returns false.
        /// </summary>
        private bool IsNumeric(string valor)
        {
            if (string.IsNullOrEmpty(valor)) return false;

            // The final \d+ forces a digit after any dot, which is why "3." is rejected.
            string pattern = @"^-?\d*\.?\d+$";
            return Regex.IsMatch(valor, pattern);
        }
        /// <summary>
        /// Key filter for whole-number text boxes. Top-row digits, numpad digits and Tab pass
        /// through, Escape clears the box, and every other key is swallowed.
        /// </summary>
        private void ValidateNumeroEntero_KeyDown(object sender, KeyEventArgs e)
        {
            // The range checks rely on D0 to D9 and NumPad0 to NumPad9 being consecutive values in
            // the Key enum.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Tab))
            {
                e.Handled = false;
            }
            else
            {
                // Escape clears the text directly here, without setting State_escape or calling
                // any lost-focus handler.
                if (e.Key == Key.Escape)
                {
                    TextBox txt = sender as TextBox;
                    if (txt != null)
                    {
                        txt.Text = string.Empty;
                    }
                }

                // Marking the event handled stops the keystroke from reaching the text box.
                e.Handled = true;
            }
        }

        /// <summary>
        /// On Escape, this clears the text box and calls the lost-focus handler for the five text
        /// boxes named below. Every other key passes through untouched.
        /// </summary>
        private void KeysInput_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (!(sender is TextBox txt)) return;

                string name = txt.Name;
                if (e.Key == Key.Escape)
                {
                    // State_escape stays true only for the duration of the handler call, so the
                    // lost-focus handler can tell an Escape clear apart from a normal focus
                    // change; the handlers receive null sender and args.
                    State_escape = true;
                    txt.Text = string.Empty;

                    if (txt.Name == "txtFechaContraste") txtFechaContraste_LostFocus(null, null);
                    if (txt.Name == "txtCertificado") txtCertificado_LostFocus(null, null);
                    if (txt.Name == "txtSerieRetirado") txtSerieRetirado_LostFocus(null, null);
                    if (txt.Name == "txtSerieInstalado") txtSerieInstalado_LostFocus(null, null);
                    if (txt.Name == "txtMaterialFusibleCantidadRecupero") txtMaterialFusibleCantidadRecupero_LostFocus(null, null);
                    State_escape = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Does for combo boxes what KeysInput_KeyDown does for text boxes: Escape clears the combo
        /// and runs the matching lost-focus handler, while other keys pass through.
        /// </summary>
        private void KeysCombo_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                if (e.Key == Key.Escape)
                {
                    State_escape = true;
                    comboBox.Text = string.Empty;
                    // SelectedIndex -1 removes the selection as well as the typed text, so the
                    // lost-focus handler sees an empty combo.
                    comboBox.SelectedIndex = -1;

                    if (comboBox.Name == "comboInspector") comboInspector_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialMica") comboMaterialMica_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialRiel") comboMaterialRiel_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialLoza") comboMaterialLoza_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialLozaRecupero") comboMaterialLozaRecupero_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialFusible") comboMaterialFusible_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialFusibleTipo") comboMaterialFusibleTipo_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialFusibleRecupero") comboMaterialFusibleRecupero_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialCerradura") comboMaterialCerradura_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialTablero") comboMaterialTablero_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialConductor") comboMaterialConductor_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialITM") comboMaterialITM_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialITMTipo") comboMaterialITMTipo_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialITMRecupero") comboMaterialITMRecupero_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialTapa") comboMaterialTapa_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialTapaTipo") comboMaterialTapaTipo_LostFocus(null, null);
                    if (comboBox.Name == "comboMaterialTapaRecupero") comboMaterialTapaRecupero_LostFocus(null, null);
                    State_escape = false;
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Key filter for unsigned decimal boxes: digits, the numpad decimal key, the main period
        /// key and Tab pass through; Escape clears the box; all other keys are blocked. The number
        /// of dots is not limited here.
        /// </summary>
        private void ValidateNumeroDecimal_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
            }
            // Period is accepted from both the main keyboard and the numpad.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.OemPeriod) || (e.Key == Key.Tab))
            {
                e.Handled = false;
            }
            else
            {
                if (textBox != null)
                {
                    if (e.Key == Key.Escape)
                    {
                        textBox.Text = string.Empty;
                    }
                }

                e.Handled = true;
            }
        }
        /// <summary>
        /// Key filter for readings that may be written as fractions. It adds Space, Oem2 and Divide
        /// to the decimal keys so that text such as "1 1/2" can be typed.
        /// </summary>
        private void ValidateNumeroDecimalFraccionLectura_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
            }
            // This first branch is the plain decimal set. The else-if repeats those keys and adds
            // Space, Oem2 and the numpad Divide, so only the added keys reach it.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.OemPeriod) || (e.Key == Key.Tab))
            {
                e.Handled = false;
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.OemPeriod || e.Key == Key.Tab || e.Key == Key.Space || e.Key == Key.Oem2) || (e.Key == Key.Divide))
            {
                e.Handled = false;
            }
            else
            {
                if (textBox != null)
                {
                    if (e.Key == Key.Escape)
                    {
                        textBox.Text = string.Empty;
                    }
                }

                e.Handled = true;
            }
        }
        /// <summary>
        /// Key filter for signed decimals: the decimal keys plus the main minus key and the numpad
        /// Subtract pass through, and Escape clears the box. Where the minus sign appears is not
        /// checked here.
        /// </summary>
        private void ValidateNumeroDecimalSigno_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
            }
            // Both minus keys are allowed; whether the resulting text is a valid number is left to
            // later checks such as IsNumeric.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.OemPeriod || e.Key == Key.OemMinus || e.Key == Key.Subtract) || (e.Key == Key.Tab))
            {
                e.Handled = false;
            }
            else
            {
                if (textBox != null)
                {
                    if (e.Key == Key.Escape)
                    {
                        textBox.Text = string.Empty;
                    }
                }

                e.Handled = true;
            }
        }
        /// <summary>
        /// Returns true only for text made of ASCII digits with at most one dot that is neither
        /// first nor last. Null throws when Length is read, and empty text throws
        /// IndexOutOfRangeException at numero[0].
        /// </summary>
        private bool ValidDecimal(string numero)
        {
            // 111111.22 --> true
            // 111111. --> false
            // 111111./.111111 --> false
            // 1/2 --> false
            // 2,3 --> false

            int contar_punto = 0;
            int len_str = numero.Length;

            // Rejects a leading dot, a trailing dot or a trailing minus; for example ".5", "5."
            // and "5-" return false here.
            if (numero[0] == '.' || numero[len_str - 1] == '.' || numero[len_str - 1] == '-') // '.' o '-' en posicion 0 o en ultima posicion
            {
                return false;    //--> false
            }
            if (numero[len_str - 1] == '.')
            {
                numero = (double.Parse(numero)).ToString("0");
            }

            // A leading minus adds to the dot counter before the loop, but the loop still reaches
            // that '-' at index 0 and returns false because it is not a digit, so "-5" is
            // rejected.
            if (numero[0] == '-') contar_punto++;

            // Each character must be a dot or a code from 48 to 57 ('0' to '9'). "2,3" fails at
            // the comma, and "1.2.3" fails when the second dot pushes the counter to 2.
            for (int i = 0; i != len_str; i++)
            {
                if (numero[i] == '.') contar_punto++;
                else if (numero[i] < 48 || numero[i] > 57) return false;
                if (contar_punto > 1) return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only lengths: the text before the first dot must have at most numEnteros
        /// characters, and each run after a dot at most numDecimales. For example, "123.45" with 3
        /// and 2 passes, while "1234.5" fails at the fourth character. Null throws when Length is
        /// read.
        /// </summary>
        private bool CountIntsOrPoint(string numero, int numDecimales, int numEnteros)
        {
            int contar_len = numero.Length;
            int contador = 0;
            bool foundPoint = false;

            // Any non-dot character is counted, including a minus sign, so "-123" needs numEnteros
            // of at least 4.
            for (int i = 0; i != contar_len; i++)
            {
                contador++;
                if (numero[i] == '.')
                {
                    // The counter drops to 0 at a dot, so the next character counts as the first
                    // decimal. Each further dot starts a new decimal run.
                    contador = 0;
                    foundPoint = true;
                }
                else if ((foundPoint && contador > numDecimales) || (!foundPoint && contador > numEnteros)) return false;
            }

            return true;
        }
        /// <summary>
        /// Blocks every key except Tab, so the box can be tabbed through but not typed into.
        /// </summary>
        private void ValidateTab_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }
        /// <summary>
        /// Returns a new array with the element appended, or the same array instance when the
        /// element is already present. For example, ["a","b"] plus "c" gives ["a","b","c"], while
        /// ["a","b"] plus "a" returns the input unchanged. A null array gives null.
        /// </summary>
        public string[] AddItemArrayWithList(string[] inputArray, string elementToAdd)
        {
            if (inputArray == null)
            {
                return null; // Verificar si el arreglo de entrada es nulo
            }

            // Buscar si el elemento ya existe en el arreglo
            int index = Array.IndexOf(inputArray, elementToAdd);
            // Array.IndexOf compares strings by value, so an equal string already in the array
            // counts as a duplicate even if it is a different instance.
            if (index >= 0)
            {
                // El elemento ya existe, no agregamos duplicados y devolvemos el arreglo original
                return inputArray;
            }

            // El elemento no existe, crear un nuevo modificado y agregar el nuevo elemento
            var modifiedArray = new List<string>();
            for (int j = 0; j < inputArray.Length; j++)
            {
                modifiedArray.Add(inputArray[j]);
            }
            modifiedArray.Add(elementToAdd);

            return modifiedArray.ToArray(); // Devolver el nuevo arreglo que contiene el nuevo elemento
        }
        /// <summary>
        /// Returns a new array without any element equal to the given one, or the same instance
        /// when there is no match. For example, ["a","b","a"] minus "a" gives ["b"]. A null array
        /// gives null.
        /// </summary>
        public string[] DeleteItemArrayWithList(string[] inputArray, string elementToRemove)
        {
            if (inputArray == null)
            {
                return null; // Verificar si el arreglo de entrada es nulo
            }

            // Buscar si el elemento existe en el arreglo
            int index = Array.IndexOf(inputArray, elementToRemove);
            // When the element is absent, no copy is made, so the caller still holds the same
            // array object.
            if (index < 0)
            {
                // El elemento no existe, no se puede eliminar, devolver el arreglo original
                return inputArray;
            }

            // Crear una nueva lista sin el elemento a eliminar
            var updatedList = new List<string>(inputArray.Length);
            for (int j = 0; j < inputArray.Length; j++)
            {
                // String != compares values, so every occurrence is removed, not just the one
                // found by IndexOf.
                if (inputArray[j] != elementToRemove)
                {
                    updatedList.Add(inputArray[j]); // Añadir todos los elementos excepto el que se va a eliminar
                }
            }

            return updatedList.ToArray(); // Devolver el nuevo arreglo sin el elemento eliminado
        }
        /// <summary>
        /// Trims the text, lower-cases each space-separated word, upper-cases its first letter and
        /// joins the words with single spaces. For example, "  hOLA   mundo " becomes "Hola Mundo".
        /// Null input throws at Trim.
        /// </summary>
        private string capitalizeText(string text)
        {
            string newText = "";
            text = text.Trim();

            if (text != string. Empty)
            {
                // Only the space character splits words, so tabs and newlines stay inside a word.
                string[] words = text.Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Trim().ToLower();
                    // Runs of spaces produce empty entries in the split; skipping them collapses
                    // the gaps to a single space.
                    if (words[i].Length == 0) continue;
                    // ToUpper and ToLower without a culture argument use the current culture.
                    string firstCharUpper = char.ToUpper(words[i][0]).ToString() + words[i].Substring(1);
                    newText += firstCharUpper + " ";
                }
            }
            // The final Trim removes the space added after the last word; blank input returns an
            // empty string.
            return newText.Trim();
        }
    }
}
