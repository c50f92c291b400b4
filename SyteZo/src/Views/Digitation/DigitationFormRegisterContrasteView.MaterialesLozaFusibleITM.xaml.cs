/*
 * Handles focus loss on the material pickers of the production register window for six material
 * groups. It keeps the datosProduccion string fields, the MaterialesInstalados and
 * MaterialesRecuperados lists and the dependent pickers in step with the user's choices. Each
 * handler compares the picker's selection with the value already stored and skips the update when
 * they match, so leaving a field unchanged adds no second entry. On a change it first passes the
 * stored id or subcategory to quitarMaterialInstalado or quitarMaterialRecupero, then overwrites
 * the stored fields and builds a new DigitationContrasteModel. Lock, board and conductor add their
 * installed entry on material choice, while Loza, fuse and ITM add it only once a type is chosen
 * and show a recovered-material picker only for type index 1. Every handler ends with
 * validateItemMaterial, each passing its own number from 4 to 15.
 */
using SyteZo.Models;
using System;
using System.Globalization;
using System.Windows;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterContrasteView : Window
    {
        #region Material Loza (Caja de Distribución)

        /// <summary>
        /// Reacts to the Loza type picker. On a new type it re-adds the Loza installed entry with
        /// that type and wipes any recovered Loza choice. For type index 1 it also shows and fills
        /// the recovered picker, based on comboMaterialLoza's value.
        /// </summary>
        private void comboMaterialLozaTipo_LostFocus(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is picked; that case goes to the else branch, which
            // clears both the installed and the recovered Loza state.
            if (comboMaterialLozaTipo.SelectedIndex > -1)
            {
                int comboMaterialLozaTipoValue = comboMaterialLozaTipo.SelectedIndex;
                // The stored type is the picker index as a string, so choosing index 1 when "1" is
                // already stored skips everything and keeps the current entries.
                if (datosProduccion.PdLozaTipoInstalado != comboMaterialLozaTipoValue.ToString())
                {

                    // Called with the stored Loza id before the replacement entry is added to
                    // MaterialesInstalados, so any earlier Loza entry is handled before the new
                    // one exists.
                    quitarMaterialInstalado(datosProduccion.PdLozaIdMaterialInstalado);
                    datosProduccion.PdLozaTipoInstalado = comboMaterialLozaTipoValue.ToString();

                    DigitationContrasteModel materialInstalado = new DigitationContrasteModel();
                    materialInstalado.IdProduccion = IdRegistroProduccion;
                    // Both the id and the quantity go through int.Parse, so they must already be
                    // stored as integer strings by the time a type is chosen; an empty string
                    // makes int.Parse throw FormatException.
                    materialInstalado.MaterialId = int.Parse(datosProduccion.PdLozaIdMaterialInstalado);
                    materialInstalado.MaterialCantidad = int.Parse(datosProduccion.PdLozaCantidadInstalado);
                    // MaterialTipo carries the type index as a string, for example "1" when the
                    // second item is picked.
                    materialInstalado.MaterialTipo = datosProduccion.PdLozaTipoInstalado;
                    MaterialesInstalados.Add(materialInstalado);

                    // A type change invalidates any recovered choice, so the recovered entry and
                    // every recovered field are reset. The index is set to "-1" so that the
                    // recovered handler treats any later pick as a change.
                    quitarMaterialRecupero(datosProduccion.PdLozaSubcategoriaRecupero);

                    datosProduccion.PdLozaNombreRecupero = string.Empty;
                    datosProduccion.PdLozaCantidadRecupero = string.Empty;
                    datosProduccion.PdLozaSubcategoriaRecupero = string.Empty;
                    datosProduccion.PdLozaIndexRecupero = "-1";
                    // ItemsSource is set to null before Items.Clear because WPF does not allow
                    // direct edits to Items while an ItemsSource is in use.
                    comboMaterialLozaRecupero.ItemsSource = null;
                    comboMaterialLozaRecupero.Items.Clear();
                    comboMaterialLozaRecupero.SelectedIndex = -1;
                     // Hidden by default; only type index 1 makes it visible again below.
                     campoMaterialLozaRecupero.Visibility = Visibility.Collapsed;

                    if (comboMaterialLozaTipoValue == 1)
                    {
                        campoMaterialLozaRecupero.Visibility = Visibility.Visible;

                        // The options depend on comboMaterialLoza's value, which must unbox to
                        // int. Their order must match the switch in
                        // comboMaterialLozaRecupero_LostFocus: with 9, index 2 maps to
                        // "Interruptor 2x32"; with 10, index 1 maps to "Interruptor 3x32".
                        if ((int)comboMaterialLoza.SelectedValue == 9)
                        {
                            comboMaterialLozaRecupero.Items.Add("Loza Monofásico");
                            comboMaterialLozaRecupero.Items.Add("Loza Trifásico");
                            comboMaterialLozaRecupero.Items.Add("Interruptor 2x32");
                        }
                        else if ((int)comboMaterialLoza.SelectedValue == 10)
                        {
                            comboMaterialLozaRecupero.Items.Add("Loza Trifásico");
                            comboMaterialLozaRecupero.Items.Add("Interruptor 3x32");
                        }
                        else
                        {
                            // Any other Loza value leaves the recovered picker visible but empty
                            // and warns the user. No loadInit check guards this message, unlike
                            // the ITM one.
                            MessageBox.Show("El material no cumple con las condiciones establecidas. Por favor, asegúrese de que se trate de un material nuevo y póngase en contacto con el desarrollador.", "Alerta");
                        }
                    }
                }
            }
            else
            {
                // Nothing selected: both entries are passed to the quitar methods and all type and
                // recovered fields are blanked, while the stored Loza id and quantity are left as
                // they are.
                quitarMaterialInstalado(datosProduccion.PdLozaIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdLozaSubcategoriaRecupero);
                comboMaterialLozaTipo.SelectedIndex = -1;
                datosProduccion.PdLozaTipoInstalado = string.Empty;

                datosProduccion.PdLozaNombreRecupero = string.Empty;
                datosProduccion.PdLozaCantidadRecupero = string.Empty;
                datosProduccion.PdLozaSubcategoriaRecupero = string.Empty;
                datosProduccion.PdLozaIndexRecupero = "-1";
                comboMaterialLozaRecupero.ItemsSource = null;
                comboMaterialLozaRecupero.Items.Clear();
                comboMaterialLozaRecupero.SelectedIndex = -1;
                campoMaterialLozaRecupero.Visibility = Visibility.Collapsed;
            }

            // Runs on every path, including when the selection did not change.
            validateItemMaterial(4);
        }

        /// <summary>
        /// Records the recovered Loza item. It maps the picked index to a name using the same
        /// per-value lists the type handler filled, then adds one entry with quantity 1 and
        /// subcategory "3".
        /// </summary>
        private void comboMaterialLozaRecupero_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialLozaRecupero.SelectedIndex > -1)
            {
                int comboMaterialLozaRecuperoValue = comboMaterialLozaRecupero.SelectedIndex;
                // Compared with PdLozaIndexRecupero, which the type handler resets to "-1", so the
                // first pick after a type change always counts as new.
                if (datosProduccion.PdLozaIndexRecupero != comboMaterialLozaRecuperoValue.ToString())
                {
                    quitarMaterialRecupero(datosProduccion.PdLozaSubcategoriaRecupero);
                    datosProduccion.PdLozaIndexRecupero = comboMaterialLozaRecuperoValue.ToString();
                    // Indexes follow the order in which the type handler added the items; for
                    // example, value 10 with index 0 gives "Loza Trifásico".
                    if ((int)comboMaterialLoza.SelectedValue == 9)
                    {
                        switch (comboMaterialLozaRecupero.SelectedIndex)
                        {
                            case 0:
                                datosProduccion.PdLozaNombreRecupero = "Loza Monofásico";
                                break;
                            case 1:
                                datosProduccion.PdLozaNombreRecupero = "Loza Trifásico";
                                break;
                            case 2:
                                datosProduccion.PdLozaNombreRecupero = "Interruptor 2x32";
                                break;
                        }
                    }
                    if ((int)comboMaterialLoza.SelectedValue == 10)
                    {
                        switch (comboMaterialLozaRecupero.SelectedIndex)
                        {
                            case 0:
                                datosProduccion.PdLozaNombreRecupero = "Loza Trifásico";
                                break;
                            case 1:
                                datosProduccion.PdLozaNombreRecupero = "Interruptor 3x32";
                                break;
                        }
                    }
                    // The recovered Loza quantity is fixed at one; unlike the fuse group, there is
                    // no quantity box for it.
                    datosProduccion.PdLozaCantidadRecupero = "1";
                    datosProduccion.PdLozaSubcategoriaRecupero = "3";

                    DigitationContrasteModel materialRecuperado = new DigitationContrasteModel();
                    materialRecuperado.IdProduccion = IdRegistroProduccion;
                    // SubcategoriaId is parsed from the string set just above, so it is always 3
                    // on this path.
                    materialRecuperado.SubcategoriaId = int.Parse(datosProduccion.PdLozaSubcategoriaRecupero);
                    materialRecuperado.Material = datosProduccion.PdLozaNombreRecupero;
                    materialRecuperado.MaterialCantidad = int.Parse(datosProduccion.PdLozaCantidadRecupero);
                    materialRecuperado.MaterialIndex = datosProduccion.PdLozaIndexRecupero;


                    MaterialesRecuperados.Add(materialRecuperado);
                }
            }
            else
            {
                // The stored subcategory is passed for removal before it is blanked, because once
                // it is cleared the key for the earlier entry is gone.
                quitarMaterialRecupero(datosProduccion.PdLozaSubcategoriaRecupero);
                comboMaterialLozaRecupero.SelectedIndex = -1;
                datosProduccion.PdLozaNombreRecupero = string.Empty;
                datosProduccion.PdLozaCantidadRecupero = string.Empty;
                datosProduccion.PdLozaSubcategoriaRecupero = string.Empty;
            }

            validateItemMaterial(5);
        }
        #endregion

        #region Material Fusible
        /// <summary>
        /// Fuse material handler. It stores the chosen id and a quantity derived from it, refills
        /// the type picker with Instalación and Reemplazo, and resets the recovered fuse state. The
        /// installed entry itself is added later by comboMaterialFusibleTipo_LostFocus.
        /// </summary>
        private void comboMaterialFusible_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialFusible.SelectedIndex > -1)
            {
                // Compared as the SelectedValue string, so picking the material already stored
                // skips the reset and keeps the type already chosen.
                string comboMaterialFusibleValue = comboMaterialFusible.SelectedValue.ToString();
                if (datosProduccion.PdFusibleIdMaterialInstalado != comboMaterialFusibleValue)
                {

                    // Called with the previous fuse id before the next line overwrites it; after
                    // that, the old id is no longer held here.
                    quitarMaterialInstalado(datosProduccion.PdFusibleIdMaterialInstalado);
                    datosProduccion.PdFusibleIdMaterialInstalado = comboMaterialFusibleValue;
                    // int.Parse needs SelectedValue to be an integer string. Value 11 gives
                    // quantity "2", 12 gives "3", and any other value gives "0".
                    switch (int.Parse(comboMaterialFusibleValue))
                    {
                        case 11:
                            datosProduccion.PdFusibleCantidadInstalado = "2";
                            break;
                        case 12:
                            datosProduccion.PdFusibleCantidadInstalado = "3";
                            break;
                        default:
                            datosProduccion.PdFusibleCantidadInstalado = "0";
                            break;
                    }
                    // The type is blanked and the picker refilled, so the user must pick a type
                    // again. Since the stored type is now empty, any pick in the type picker
                    // counts as a change.
                    datosProduccion.PdFusibleTipoInstalado = string.Empty;
                    comboMaterialFusibleTipo.ItemsSource = null;
                    comboMaterialFusibleTipo.Items.Clear();
                    comboMaterialFusibleTipo.SelectedIndex = -1;
                    // Index 0 is Instalación and index 1 is Reemplazo; the type handler shows the
                    // recovered picker only for index 1.
                    comboMaterialFusibleTipo.Items.Add("Instalación");
                    comboMaterialFusibleTipo.Items.Add("Reemplazo");

                    // Resetting the recovered fuse fields here keeps a recovered choice from
                    // surviving a material change.
                    quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                    datosProduccion.PdFusibleNombreRecupero = string.Empty;
                    datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                    datosProduccion.PdFusibleSubcategoriaRecupero = string.Empty;
                    datosProduccion.PdFusibleIndexRecupero = "-1";
                    comboMaterialFusibleRecupero.ItemsSource = null;
                    comboMaterialFusibleRecupero.Items.Clear();
                    comboMaterialFusibleRecupero.SelectedIndex = -1;
                    // The quantity box is cleared as well, because its LostFocus handler is what
                    // adds the recovered fuse entry.
                    txtMaterialFusibleCantidadRecupero.Text = string.Empty;
                    campoMaterialFusibleRecupero.Visibility = Visibility.Collapsed;

                }
            }
            else
            {
                // Nothing selected: every installed and recovered fuse field is cleared, and the
                // type picker is emptied without being refilled.
                quitarMaterialInstalado(datosProduccion.PdFusibleIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                datosProduccion.PdFusibleIdMaterialInstalado = string.Empty;
                datosProduccion.PdFusibleCantidadInstalado = string.Empty;
                datosProduccion.PdFusibleTipoInstalado = string.Empty;
                comboMaterialFusibleTipo.ItemsSource = null;
                comboMaterialFusibleTipo.Items.Clear();
                comboMaterialFusibleTipo.SelectedIndex = -1;

                datosProduccion.PdFusibleNombreRecupero = string.Empty;
                datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                datosProduccion.PdFusibleSubcategoriaRecupero = string.Empty;
                datosProduccion.PdFusibleIndexRecupero = "-1";
                comboMaterialFusibleRecupero.ItemsSource = null;
                comboMaterialFusibleRecupero.Items.Clear();
                comboMaterialFusibleRecupero.SelectedIndex = -1;
                txtMaterialFusibleCantidadRecupero.Text = string.Empty;
                campoMaterialFusibleRecupero.Visibility = Visibility.Collapsed;
            }
            validateItemMaterial(6);
        }

        /// <summary>
        /// Fuse type handler. It adds the installed fuse entry with the stored id, the derived
        /// quantity and the chosen type, then resets the recovered fuse state. For index 1 it
        /// offers Fusible 30 and Fusible 60 when the fuse value is 11 or 12.
        /// </summary>
        private void comboMaterialFusibleTipo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialFusibleTipo.SelectedIndex > -1)
            {
                int comboMaterialFusibleTipoValue = comboMaterialFusibleTipo.SelectedIndex;
                if (datosProduccion.PdFusibleTipoInstalado != comboMaterialFusibleTipoValue.ToString())
                {

                    quitarMaterialInstalado(datosProduccion.PdFusibleIdMaterialInstalado);
                    datosProduccion.PdFusibleTipoInstalado = comboMaterialFusibleTipoValue.ToString();

                    DigitationContrasteModel materialInstalado = new DigitationContrasteModel();
                    materialInstalado.IdProduccion = IdRegistroProduccion;
                    // Relies on comboMaterialFusible_LostFocus having stored the id and quantity;
                    // for example, id 12 was stored with quantity "3", so the entry gets
                    // MaterialCantidad 3.
                    materialInstalado.MaterialId = int.Parse(datosProduccion.PdFusibleIdMaterialInstalado);
                    materialInstalado.MaterialCantidad = int.Parse(datosProduccion.PdFusibleCantidadInstalado);
                    materialInstalado.MaterialTipo = datosProduccion.PdFusibleTipoInstalado;
                    MaterialesInstalados.Add(materialInstalado);

                    // Any recovered fuse entry tied to the old type is passed for removal, and its
                    // fields and the quantity box are reset.
                    quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                    datosProduccion.PdFusibleNombreRecupero = string.Empty;
                    datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                    datosProduccion.PdFusibleSubcategoriaRecupero = string.Empty;
                    datosProduccion.PdFusibleIndexRecupero = "-1";
                    comboMaterialFusibleRecupero.ItemsSource = null;
                    comboMaterialFusibleRecupero.Items.Clear();
                    comboMaterialFusibleRecupero.SelectedIndex = -1;
                    txtMaterialFusibleCantidadRecupero.Text = string.Empty;
                    datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                    campoMaterialFusibleRecupero.Visibility = Visibility.Collapsed;

                    if (comboMaterialFusibleTipoValue == 1) // Interruptor en el critero de ( Instalacion o Reemplazo )
                    {
                        campoMaterialFusibleRecupero.Visibility = Visibility.Visible;
                            // Both 11 and 12 get the same two options. Their order must match the
                            // switch in comboMaterialFusibleRecupero_LostFocus, where 0 is Fusible
                            // 30 and 1 is Fusible 60.
                            if ((int)comboMaterialFusible.SelectedValue == 11 || (int)comboMaterialFusible.SelectedValue == 12)
                            {
                            comboMaterialFusibleRecupero.Items.Add("Fusible 30");
                            comboMaterialFusibleRecupero.Items.Add("Fusible 60");
                            }
                            else
                            {
                                // Warns and leaves the recovered picker visible but empty; no
                                // loadInit check guards this message.
                                MessageBox.Show("El material no cumple con las condiciones establecidas. Por favor, asegúrese de que se trate de un material nuevo y póngase en contacto con el desarrollador.", "Alerta");
                                comboMaterialFusibleRecupero.SelectedItem = null;
                                comboMaterialFusibleRecupero.Items.Clear();
                                comboMaterialFusibleRecupero.SelectedIndex = -1;
                            }
                    }
                }
            }
            else
            {
                // Nothing selected: both entries are passed to the quitar methods and all type and
                // recovered fields are reset, while the stored fuse id and quantity are kept.
                quitarMaterialInstalado(datosProduccion.PdFusibleIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                comboMaterialFusibleTipo.SelectedIndex = -1;
                datosProduccion.PdFusibleTipoInstalado = string.Empty;

                datosProduccion.PdFusibleNombreRecupero = string.Empty;
                datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                datosProduccion.PdFusibleSubcategoriaRecupero = string.Empty;
                datosProduccion.PdFusibleIndexRecupero = "-1";
                comboMaterialFusibleRecupero.ItemsSource = null;
                comboMaterialFusibleRecupero.Items.Clear();
                comboMaterialFusibleRecupero.SelectedIndex = -1;
                txtMaterialFusibleCantidadRecupero.Text = string.Empty;
                datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                campoMaterialFusibleRecupero.Visibility = Visibility.Collapsed;
            }

            validateItemMaterial(7);
        }

        /// <summary>
        /// Stores the recovered fuse name, index and subcategory "5" but adds no entry itself. The
        /// entry is built only when a valid quantity is entered in
        /// txtMaterialFusibleCantidadRecupero.
        /// </summary>
        private void comboMaterialFusibleRecupero_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialFusibleRecupero.SelectedIndex > -1)
            {
                int comboMaterialFusibleRecuperoValue = comboMaterialFusibleRecupero.SelectedIndex;
                if (datosProduccion.PdFusibleIndexRecupero != comboMaterialFusibleRecuperoValue.ToString())
                {
                    // Any earlier recovered fuse entry is passed for removal, since a new name
                    // needs its quantity entered again.
                    quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                    datosProduccion.PdFusibleIndexRecupero = comboMaterialFusibleRecuperoValue.ToString();
                    switch (comboMaterialFusibleRecupero.SelectedIndex)
                    {
                        case 0:
                            datosProduccion.PdFusibleNombreRecupero = "Fusible 30";
                            break;
                        case 1:
                            datosProduccion.PdFusibleNombreRecupero = "Fusible 60";
                            break;
                    }

                    // Setting the subcategory is what lets the quantity handler accept a number,
                    // because that handler requires it to be non-empty.
                    datosProduccion.PdFusibleSubcategoriaRecupero = "5";
                    // The quantity is cleared in both the model and the box, so the user must
                    // enter it again for the newly chosen fuse.
                    datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                    txtMaterialFusibleCantidadRecupero.Text = string.Empty;
                }
            }
            else
            {
                // Writes a trace line to the console, then clears the recovered state, including
                // the quantity box.
                Console.WriteLine("eliminar recupero");
                quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                comboMaterialFusibleRecupero.SelectedIndex = -1;
                datosProduccion.PdFusibleNombreRecupero = string.Empty;
                datosProduccion.PdFusibleSubcategoriaRecupero = string.Empty;
                datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                txtMaterialFusibleCantidadRecupero.Text = string.Empty;
            }

            validateItemMaterial(8);
        }

        /// <summary>
        /// Validates the recovered fuse count and, when it differs from the stored one, replaces
        /// the recovered fuse entry with one holding that count.
        /// </summary>
        private void txtMaterialFusibleCantidadRecupero_LostFocus(object sender, RoutedEventArgs e)
        {
            int cantidadFusiblesRecupero;
            // Accepted only if a recovered fuse was chosen (subcategory set) and the text parses
            // as an integer from 0 to 3. For example, "2" passes, while "4", "-1", "abc" or an
            // empty box go to the else branch.
            if (!string.IsNullOrEmpty(datosProduccion.PdFusibleSubcategoriaRecupero) &&
                txtMaterialFusibleCantidadRecupero.Text.Length > 0 &&
                int.TryParse(txtMaterialFusibleCantidadRecupero.Text, out cantidadFusiblesRecupero) &&
                cantidadFusiblesRecupero >= 0 &&
                cantidadFusiblesRecupero <= 3)
            {
                // int.TryParse accepts surrounding whitespace, so the text is trimmed before it is
                // stored; " 2 " is stored as "2" and then compares equal to a later "2".
                string campoMaterialFusibleCantidadRecupero = txtMaterialFusibleCantidadRecupero.Text.Trim().ToString();
                // An unchanged quantity skips the update, so tabbing through the box does not add
                // a second entry.
                if (datosProduccion.PdFusibleCantidadRecupero != campoMaterialFusibleCantidadRecupero.ToString())
                {
                    quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                    datosProduccion.PdFusibleCantidadRecupero = campoMaterialFusibleCantidadRecupero.ToString();

                    DigitationContrasteModel materialRecuperado = new DigitationContrasteModel();
                    materialRecuperado.IdProduccion = IdRegistroProduccion;
                    materialRecuperado.SubcategoriaId = int.Parse(datosProduccion.PdFusibleSubcategoriaRecupero);
                    materialRecuperado.Material = datosProduccion.PdFusibleNombreRecupero;
                    // Read with double.Parse from a string already checked to be an integer
                    // between 0 and 3.
                    materialRecuperado.MaterialCantidad = double.Parse(datosProduccion.PdFusibleCantidadRecupero);
                    materialRecuperado.MaterialIndex = datosProduccion.PdFusibleIndexRecupero;


                    MaterialesRecuperados.Add(materialRecuperado);
                }
            }
            else
            {
                // Invalid or empty input passes the recovered entry for removal and clears the
                // quantity in both the model and the box.
                quitarMaterialRecupero(datosProduccion.PdFusibleSubcategoriaRecupero);
                // The message is suppressed while loadInit is set and when no recovered fuse is
                // chosen. An empty box after a recovered fuse has been chosen also reaches this
                // line and shows it.
                if (!loadInit && !string.IsNullOrEmpty(datosProduccion.PdFusibleSubcategoriaRecupero))
                    MessageBox.Show("La cantidad de fusibles recuperados está fuera de rango. El valor debe estar entre 0 y 3. Ingrese un valor válido.", "Error");

                datosProduccion.PdFusibleCantidadRecupero = string.Empty;
                txtMaterialFusibleCantidadRecupero.Text = string.Empty;
            }

            validateItemMaterial(9);
        }
        #endregion

        #region Material Cerradura 
        /// <summary>
        /// Lock handler: a new selection at once replaces the installed lock entry with quantity 1
        /// and MaterialTipo "0". This group has no type or recovered picker.
        /// </summary>
        private void comboMaterialCerradura_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialCerradura.SelectedIndex > -1)
            {
                string comboMaterialCerraduraValue = comboMaterialCerradura.SelectedValue.ToString();
                if (datosProduccion.PdCerraduraIdMaterialInstalado != comboMaterialCerraduraValue)
                {

                    // The old id is passed to quitarMaterialInstalado before the next line
                    // overwrites it with the new SelectedValue.
                    quitarMaterialInstalado(datosProduccion.PdCerraduraIdMaterialInstalado);
                    datosProduccion.PdCerraduraIdMaterialInstalado = comboMaterialCerradura.SelectedValue.ToString();
                    datosProduccion.PdCerraduraCantidadInstalado = "1";

                    DigitationContrasteModel materialInstalado = new DigitationContrasteModel();
                    materialInstalado.IdProduccion = IdRegistroProduccion;
                    materialInstalado.MaterialId = int.Parse(datosProduccion.PdCerraduraIdMaterialInstalado);
                    materialInstalado.MaterialCantidad = int.Parse(datosProduccion.PdCerraduraCantidadInstalado);
                    materialInstalado.MaterialTipo = "0";
                    MaterialesInstalados.Add(materialInstalado);
                }
            }
            else
            {
                // Clearing also blanks the editable text of the combo, along with the stored id
                // and quantity.
                quitarMaterialInstalado(datosProduccion.PdCerraduraIdMaterialInstalado);
                comboMaterialCerradura.SelectedIndex = -1;
                comboMaterialCerradura.Text  = string.Empty;
                datosProduccion.PdCerraduraIdMaterialInstalado = string.Empty;
                datosProduccion.PdCerraduraCantidadInstalado = string.Empty;
            }

            validateItemMaterial(10);
        }
        #endregion

        #region Material Tablero 
        /// <summary>
        /// Board handler, following the same pattern as the lock handler: on a change it replaces
        /// the installed entry with quantity 1 and type "0", and on no selection it clears
        /// everything.
        /// </summary>
        private void comboMaterialTablero_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialTablero.SelectedIndex > -1)
            {
                string comboMaterialTableroValue = comboMaterialTablero.SelectedValue.ToString();
                if (datosProduccion.PdTableroIdMaterialInstalado != comboMaterialTableroValue)
                {

                    quitarMaterialInstalado(datosProduccion.PdTableroIdMaterialInstalado);
                    datosProduccion.PdTableroIdMaterialInstalado = comboMaterialTablero.SelectedValue.ToString();
                    datosProduccion.PdTableroCantidadInstalado = "1";

                    DigitationContrasteModel materialInstalado = new DigitationContrasteModel();
                    materialInstalado.IdProduccion = IdRegistroProduccion;
                    materialInstalado.MaterialId = int.Parse(datosProduccion.PdTableroIdMaterialInstalado);
                    materialInstalado.MaterialCantidad = int.Parse(datosProduccion.PdTableroCantidadInstalado);
                    materialInstalado.MaterialTipo = "0";
                    MaterialesInstalados.Add(materialInstalado);
                }
            }
            else
            {
                quitarMaterialInstalado(datosProduccion.PdTableroIdMaterialInstalado);
                comboMaterialTablero.SelectedIndex = -1;
                comboMaterialTablero.Text = string.Empty;
                datosProduccion.PdTableroIdMaterialInstalado = string.Empty;
                datosProduccion.PdTableroCantidadInstalado = string.Empty;
            }

            validateItemMaterial(11);
        }
        #endregion

        #region Material Conductor 
        /// <summary>
        /// Conductor handler: the same replace-on-change pattern as the lock and board handlers,
        /// but with a fixed fractional quantity of 0.2.
        /// </summary>
        private void comboMaterialConductor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialConductor.SelectedIndex > -1)
            {
                string comboMaterialConductorValue = comboMaterialConductor.SelectedValue.ToString();
                if (datosProduccion.PdConductorIdMaterialInstalado != comboMaterialConductorValue)
                {
                    // The console output before and after the update only traces values; it does
                    // not change any stored state.
                    Console.WriteLine("||||||||||||||||||||||||||||||||||||");
                    Console.WriteLine("datosProduccion.PdConductorIdMaterialInstalado " + datosProduccion.PdConductorIdMaterialInstalado);

                    quitarMaterialInstalado(datosProduccion.PdConductorIdMaterialInstalado);
                    datosProduccion.PdConductorIdMaterialInstalado = comboMaterialConductor.SelectedValue.ToString();
                    // The quantity is fractional, so it is read with double.Parse rather than
                    // int.Parse. It is parsed with the invariant culture, so the dot is the decimal separator.
                    datosProduccion.PdConductorCantidadInstalado = "0.2";
                    Console.WriteLine("---");
                    Console.WriteLine("datosProduccion.PdConductorIdMaterialInstalado " + datosProduccion.PdConductorIdMaterialInstalado);
                    Console.WriteLine("datosProduccion.PdConductorCantidadInstalado " + datosProduccion.PdConductorCantidadInstalado);

                    DigitationContrasteModel materialInstalado = new DigitationContrasteModel();

                    materialInstalado.IdProduccion = IdRegistroProduccion;
                    materialInstalado.MaterialId = int.Parse(datosProduccion.PdConductorIdMaterialInstalado);
                    materialInstalado.MaterialCantidad = double.Parse(datosProduccion.PdConductorCantidadInstalado, CultureInfo.InvariantCulture);
                    materialInstalado.MaterialTipo = "0";
                    Console.WriteLine("---");
                    Console.WriteLine("materialInstalado.IdProduccion " + materialInstalado.PdConductorIdMaterialInstalado);
                    Console.WriteLine("materialInstalado.MaterialId " + materialInstalado.PdConductorCantidadInstalado);
                    Console.WriteLine("materialInstalado.MaterialCantidad " + materialInstalado.PdConductorCantidadInstalado);
                    Console.WriteLine("materialInstalado.MaterialTipo " + materialInstalado.PdConductorCantidadInstalado);
                    MaterialesInstalados.Add(materialInstalado);
                }
            }
            else
            {
                // Nothing selected: the entry is passed for removal, and the combo's text, the
                // stored id and the stored quantity are cleared.
                quitarMaterialInstalado(datosProduccion.PdConductorIdMaterialInstalado);
                comboMaterialConductor.SelectedIndex = -1;
                comboMaterialConductor.Text = string.Empty;
                datosProduccion.PdConductorIdMaterialInstalado = string.Empty;
                datosProduccion.PdConductorCantidadInstalado = string.Empty;
            }

            validateItemMaterial(12);
        }
        #endregion

        #region Material ITM 
        /// <summary>
        /// ITM handler, mirroring the fuse material handler. It stores the id with quantity "1",
        /// refills the type picker with Instalación and Reemplazo and resets the recovered ITM
        /// state. Adding the installed entry is left to comboMaterialITMTipo_LostFocus.
        /// </summary>
        private void comboMaterialITM_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialITM.SelectedIndex > -1)
            {
                string comboMaterialITMValue = comboMaterialITM.SelectedValue.ToString();
                if (datosProduccion.PdITMIdMaterialInstalado != comboMaterialITMValue)
                {
                    quitarMaterialInstalado(datosProduccion.PdITMIdMaterialInstalado);
                    datosProduccion.PdITMIdMaterialInstalado = comboMaterialITMValue;
                    // Unlike the fuse group, the quantity does not depend on the chosen value.
                    datosProduccion.PdITMCantidadInstalado = "1";
                    datosProduccion.PdITMTipoInstalado = string.Empty;
                    comboMaterialITMTipo.ItemsSource = null;
                    comboMaterialITMTipo.Items.Clear();
                    comboMaterialITMTipo.SelectedIndex = -1;
                    comboMaterialITMTipo.Items.Add("Instalación");
                    comboMaterialITMTipo.Items.Add("Reemplazo");

                    // A material change discards any recovered ITM choice; the index reset to "-1"
                    // makes the next recovered pick count as new.
                    quitarMaterialRecupero(datosProduccion.PdITMSubcategoriaRecupero);
                    datosProduccion.PdITMNombreRecupero = string.Empty;
                    datosProduccion.PdITMCantidadRecupero = string.Empty;
                    datosProduccion.PdITMSubcategoriaRecupero = string.Empty;
                    datosProduccion.PdITMIndexRecupero = "-1";
                    comboMaterialITMRecupero.ItemsSource = null;
                    comboMaterialITMRecupero.Items.Clear();
                    comboMaterialITMRecupero.SelectedIndex = -1;
                    campoMaterialITMRecupero.Visibility = Visibility.Collapsed;

                }
            }
            else
            {
                // Nothing selected: clears all ITM installed and recovered state and leaves the
                // type picker empty.
                quitarMaterialInstalado(datosProduccion.PdITMIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdITMSubcategoriaRecupero);
                datosProduccion.PdITMIdMaterialInstalado = string.Empty;
                datosProduccion.PdITMCantidadInstalado = string.Empty;
                datosProduccion.PdITMTipoInstalado = string.Empty;
                comboMaterialITMTipo.ItemsSource = null;
                comboMaterialITMTipo.Items.Clear();
                comboMaterialITMTipo.SelectedIndex = -1;

                datosProduccion.PdITMNombreRecupero = string.Empty;
                datosProduccion.PdITMCantidadRecupero = string.Empty;
                datosProduccion.PdITMSubcategoriaRecupero = string.Empty;
                datosProduccion.PdITMIndexRecupero = "-1";
                comboMaterialITMRecupero.ItemsSource = null;
                comboMaterialITMRecupero.Items.Clear();
                comboMaterialITMRecupero.SelectedIndex = -1;
                campoMaterialITMRecupero.Visibility = Visibility.Collapsed;
            }
            validateItemMaterial(13);
        }

        /// <summary>
        /// ITM type handler. It adds the installed ITM entry with the chosen type and resets the
        /// recovered state. For index 1 it fills the recovered picker according to
        /// comboMaterialITM's value.
        /// </summary>
        private void comboMaterialITMTipo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialITMTipo.SelectedIndex > -1)
            {
                int comboMaterialITMTipoValue = comboMaterialITMTipo.SelectedIndex;
                if (datosProduccion.PdITMTipoInstalado != comboMaterialITMTipoValue.ToString())
                {

                    quitarMaterialInstalado(datosProduccion.PdITMIdMaterialInstalado);
                    datosProduccion.PdITMTipoInstalado = comboMaterialITMTipoValue.ToString();

                    DigitationContrasteModel materialInstalado = new DigitationContrasteModel();
                    materialInstalado.IdProduccion = IdRegistroProduccion;
                    // The id and quantity come from comboMaterialITM_LostFocus, which stores the
                    // quantity as "1", so int.Parse yields 1 once that handler has run.
                    materialInstalado.MaterialId = int.Parse(datosProduccion.PdITMIdMaterialInstalado);
                    materialInstalado.MaterialCantidad = int.Parse(datosProduccion.PdITMCantidadInstalado);
                    materialInstalado.MaterialTipo = datosProduccion.PdITMTipoInstalado;
                    MaterialesInstalados.Add(materialInstalado);

                    quitarMaterialRecupero(datosProduccion.PdITMSubcategoriaRecupero);
                    datosProduccion.PdITMNombreRecupero = string.Empty;
                    datosProduccion.PdITMCantidadRecupero = string.Empty;
                    datosProduccion.PdITMSubcategoriaRecupero = string.Empty;
                    datosProduccion.PdITMIndexRecupero = "-1";
                    comboMaterialITMRecupero.ItemsSource = null;
                    comboMaterialITMRecupero.Items.Clear();
                    comboMaterialITMRecupero.SelectedIndex = -1;
                    campoMaterialITMRecupero.Visibility = Visibility.Collapsed;

                    if (comboMaterialITMTipoValue == 1) // Interruptor en el critero de ( Instalacion o Reemplazo )
                    {
                        campoMaterialITMRecupero.Visibility = Visibility.Visible;

                            // Value 19 offers four items and value 21 offers three. These lists
                            // must stay in the same order as the switches in
                            // comboMaterialITMRecupero_LostFocus; for example, index 2 is
                            // "Interruptor 2x32" for 19 but "Interruptor T-30" for 21.
                            if ((int)comboMaterialITM.SelectedValue == 19) //  MONO
                            {
                                comboMaterialITMRecupero.Items.Add("Loza Monofásico");
                                comboMaterialITMRecupero.Items.Add("Loza Trifásico");
                                comboMaterialITMRecupero.Items.Add("Interruptor 2x32");
                                comboMaterialITMRecupero.Items.Add("Interruptor 3x32");
                            }
                            else if ((int)comboMaterialITM.SelectedValue == 21) // TRI
                            {
                                comboMaterialITMRecupero.Items.Add("Loza Trifásico");
                                comboMaterialITMRecupero.Items.Add("Interruptor 3x32");
                                comboMaterialITMRecupero.Items.Add("Interruptor T-30");
                            }
                            else
                            {
                            // Here the warning is skipped while loadInit is set, unlike the Loza
                            // and fuse warnings; either way, the recovered picker stays visible
                            // but empty.
                            if(!loadInit)
                                    MessageBox.Show("El material no cumple con las condiciones establecidas. Por favor, asegúrese de que se trate de un material nuevo y póngase en contacto con el desarrollador.", "Alerta");
                            }
                    }
                }
            }
            else
            {
                // Nothing selected: both ITM entries are passed for removal and the type and
                // recovered fields are reset, while the stored ITM id and quantity are kept.
                quitarMaterialInstalado(datosProduccion.PdITMIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdITMSubcategoriaRecupero);
                comboMaterialITMTipo.SelectedIndex = -1;
                datosProduccion.PdITMTipoInstalado = string.Empty;

                datosProduccion.PdITMNombreRecupero = string.Empty;
                datosProduccion.PdITMCantidadRecupero = string.Empty;
                datosProduccion.PdITMSubcategoriaRecupero = string.Empty;
                datosProduccion.PdITMIndexRecupero = "-1";
                comboMaterialITMRecupero.ItemsSource = null;
                comboMaterialITMRecupero.Items.Clear();
                comboMaterialITMRecupero.SelectedIndex = -1;
                campoMaterialITMRecupero.Visibility = Visibility.Collapsed;
            }

            validateItemMaterial(14);
        }

        /// <summary>
        /// Records the recovered ITM item with quantity 1 and subcategory "4", mapping the picked
        /// index to a name according to the ITM value.
        /// </summary>
        private void comboMaterialITMRecupero_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialITMRecupero.SelectedIndex > -1)
            {
                int comboMaterialITMRecuperoValue = comboMaterialITMRecupero.SelectedIndex;
                // PdITMIndexRecupero is reset to "-1" by both the material and the type handlers,
                // so the first pick after either counts as a change.
                if (datosProduccion.PdITMIndexRecupero != comboMaterialITMRecuperoValue.ToString())
                {
                    quitarMaterialRecupero(datosProduccion.PdITMSubcategoriaRecupero);
                    datosProduccion.PdITMIndexRecupero = comboMaterialITMRecuperoValue.ToString();
                    // The switch uses the local index, which holds the same SelectedIndex read
                    // above.
                    if ((int)comboMaterialITM.SelectedValue == 19)
                    {
                        switch (comboMaterialITMRecuperoValue)
                        {
                            case 0:
                                datosProduccion.PdITMNombreRecupero = "Loza Monofásico";
                                break;
                            case 1:
                                datosProduccion.PdITMNombreRecupero = "Loza Trifásico";
                                break;
                            case 2:
                                datosProduccion.PdITMNombreRecupero = "Interruptor 2x32";
                                break;
                            case 3:
                                datosProduccion.PdITMNombreRecupero = "Interruptor 3x32";
                                break;
                        }
                    }
                    if ((int)comboMaterialITM.SelectedValue == 21)
                    {
                        switch (comboMaterialITMRecuperoValue)
                        {
                            case 0:
                            datosProduccion.PdITMNombreRecupero = "Loza Trifásico";
                                break;
                            case 1:
                            datosProduccion.PdITMNombreRecupero = "Interruptor 3x32";
                                break;
                            case 2:
                            datosProduccion.PdITMNombreRecupero = "Interruptor T-30";
                                break;
                        }
                    }
                    // The count is fixed at one; there is no quantity box for recovered ITM items.
                    datosProduccion.PdITMCantidadRecupero = "1";
                    datosProduccion.PdITMSubcategoriaRecupero = "4";

                    DigitationContrasteModel materialRecuperado = new DigitationContrasteModel();
                    materialRecuperado.IdProduccion = IdRegistroProduccion;
                    materialRecuperado.SubcategoriaId = int.Parse(datosProduccion.PdITMSubcategoriaRecupero);
                    materialRecuperado.Material = datosProduccion.PdITMNombreRecupero;
                    materialRecuperado.MaterialCantidad = int.Parse(datosProduccion.PdITMCantidadRecupero);
                    materialRecuperado.MaterialIndex = datosProduccion.PdITMIndexRecupero;
                    MaterialesRecuperados.Add(materialRecuperado);
                }
            }
            else
            {
                // Clearing passes the recovered entry for removal and blanks the name, quantity
                // and subcategory.
                quitarMaterialRecupero(datosProduccion.PdITMSubcategoriaRecupero);
                comboMaterialITMRecupero.SelectedIndex = -1;
                datosProduccion.PdITMNombreRecupero = string.Empty;
                datosProduccion.PdITMCantidadRecupero = string.Empty;
                datosProduccion.PdITMSubcategoriaRecupero = string.Empty;
            }

            // Called on both branches, including when the picked index was unchanged.
            validateItemMaterial(15);
        }

        #endregion
    }
}
