/*
 * Handlers that keep datosProduccion, the MaterialesInstalados and MaterialesRecuperados lists and
 * the error labels in step with the material controls as each control loses focus. The Tapa group
 * works as a chain: comboMaterialTapa picks the installed material, comboMaterialTapaTipo then
 * picks the type and records the installed entry, and type index 1 opens
 * comboMaterialTapaRecupero, whose choice records a recovered entry. Each numbered row works in
 * two steps: its combo stores the material id, and its quantity box checks stock through
 * myRepository before recording the entry. When a selection is present, each LostFocus handler
 * compares it with the stored string and does nothing if they match; otherwise it passes the old
 * stored value to quitarMaterialInstalado or quitarMaterialRecupero before changing it.
 * ComboMaterial_SelectionChanged stops one value from staying selected in two combos of
 * comboMateriales at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SyteZo.Models;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterContrasteView
    {
        /// <summary>
        /// Stores the chosen Tapa material and resets everything that depends on it: the type combo
        /// is refilled and left unselected, and the recovery values and combo are emptied and
        /// hidden. No installed entry is added here; comboMaterialTapaTipo_LostFocus adds it once a
        /// type is chosen. Example: switching from material "3" to "5" passes "3" to
        /// quitarMaterialInstalado, then stores "5" with quantity "1" and an empty type.
        /// </summary>
        private void comboMaterialTapa_LostFocus(object sender, RoutedEventArgs e)
        {
            // SelectedIndex -1 means nothing is selected, and the else branch then clears the
            // whole Tapa group.
            if (comboMaterialTapa.SelectedIndex > -1 )
            {
                // SelectedValue holds the material id, which is compared as text with the stored
                // value.
                string materialDefault = comboMaterialTapa.SelectedValue.ToString();
                // Reselecting the same material does nothing, so the chosen type and recovery stay
                // as they were.
                if (datosProduccion.PdTapaIdMaterialInstalado != materialDefault)
                {
                    // Called with the previous id before it is overwritten, so the old material's
                    // value is the one passed.
                    quitarMaterialInstalado(datosProduccion.PdTapaIdMaterialInstalado);

                    datosProduccion.PdTapaIdMaterialInstalado = materialDefault;
                    // The Tapa quantity is fixed at "1"; comboMaterialTapaTipo_LostFocus parses
                    // this string with int.Parse when it records the entry.
                    datosProduccion.PdTapaCantidadInstalado = "1";
                    // The type is emptied, so the next type pick always differs from it and
                    // records a new entry.
                    datosProduccion.PdTapaTipoInstalado = string.Empty;


                    // ItemsSource is set to null before Items.Clear because a WPF ItemsControl
                    // does not allow changes through Items while ItemsSource is in use.
                    comboMaterialTapaTipo.ItemsSource = null;
                    comboMaterialTapaTipo.Items.Clear();
                    comboMaterialTapaTipo.SelectedIndex = -1;
                    // The order of these two items fixes the indexes that
                    // comboMaterialTapaTipo_LostFocus stores: 0 for "Instalación" and 1 for
                    // "Reemplazo", and only index 1 opens the recovery field.
                    comboMaterialTapaTipo.Items.Add("Instalación");
                    comboMaterialTapaTipo.Items.Add("Reemplazo");

                    // The recovered entry is identified by its stored subcategory, so that value
                    // is passed before it is emptied below.
                    quitarMaterialRecupero(datosProduccion.PdTapaSubcategoriaRecupero);

                    datosProduccion.PdTapaNombreRecupero = string.Empty;
                    datosProduccion.PdTapaCantidadRecupero = string.Empty;
                    datosProduccion.PdTapaSubcategoriaRecupero = string.Empty;
                    // "-1" matches no real item index, so the next recovery pick always counts as
                    // a change and is recorded.
                    datosProduccion.PdTapaIndexRecupero = "-1";

                    comboMaterialTapaRecupero.ItemsSource = null;
                    comboMaterialTapaRecupero.Items.Clear();
                    comboMaterialTapaRecupero.SelectedIndex = -1;
                    // Collapsed takes the recovery field out of the layout; only type index 1
                    // shows it again.
                    campoMaterialTapaRecupero.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Both calls use the stored values before they are blanked below.
                quitarMaterialInstalado(datosProduccion.PdTapaIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdTapaSubcategoriaRecupero);


                datosProduccion.PdTapaIdMaterialInstalado = string.Empty;
                datosProduccion.PdTapaCantidadInstalado = string.Empty;
                datosProduccion.PdTapaTipoInstalado = string.Empty;

                // The type combo is emptied and not refilled, so no type can be chosen until a
                // material is selected again and the other branch adds the two items.
                comboMaterialTapaTipo.ItemsSource = null;
                comboMaterialTapaTipo.Items.Clear();
                comboMaterialTapaTipo.SelectedIndex = -1;


                datosProduccion.PdTapaNombreRecupero = string.Empty;
                datosProduccion.PdTapaCantidadRecupero = string.Empty;
                datosProduccion.PdTapaSubcategoriaRecupero = string.Empty;
                // Reset to "-1" as in the branch above, so a later recovery pick is always treated
                // as new.
                datosProduccion.PdTapaIndexRecupero = "-1";

                comboMaterialTapaRecupero.ItemsSource = null;
                comboMaterialTapaRecupero.Items.Clear();
                comboMaterialTapaRecupero.SelectedIndex = -1;
                campoMaterialTapaRecupero.Visibility = Visibility.Collapsed;
            }
            // This handler passes 16 to validateItemMaterial; the type and recovery handlers pass
            // 17 and 18.
            validateItemMaterial(16);
        }

        /// <summary>
        /// Records the installed Tapa entry once a type is chosen, using the material id and the
        /// quantity "1" stored by comboMaterialTapa_LostFocus, and then resets the recovery. For
        /// type index 1 it also shows the recovery field and, when the material value is above 0,
        /// fills it with two choices.
        /// </summary>
        private void comboMaterialTapaTipo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialTapaTipo.SelectedIndex > -1)
            {
                // The type is kept as its index in text form, "0" or "1", and compared as a string
                // with the stored value.
                int materialDefault = comboMaterialTapaTipo.SelectedIndex;

                if (datosProduccion.PdTapaTipoInstalado != materialDefault.ToString())
                {
                    // The old value is passed before the entry with the new type is added, so
                    // changing from "0" to "1" does not leave the new entry's addition ahead of
                    // the removal.
                    quitarMaterialInstalado(datosProduccion.PdTapaIdMaterialInstalado);

                    datosProduccion.PdTapaTipoInstalado = materialDefault.ToString();

                    // Both int.Parse calls depend on comboMaterialTapa_LostFocus having stored a
                    // material id and the quantity "1"; an empty string here would throw
                    // FormatException.
                    var m = new DigitationContrasteModel
                    {
                        IdProduccion = IdRegistroProduccion,
                        MaterialId = int.Parse(datosProduccion.PdTapaIdMaterialInstalado),
                        MaterialCantidad = int.Parse(datosProduccion.PdTapaCantidadInstalado),
                        MaterialTipo = datosProduccion.PdTapaTipoInstalado
                    };
                    // This is the only place in the Tapa group where an installed entry is added,
                    // so without a type the material is not recorded.
                    MaterialesInstalados.Add(m);

                    // Any recovery chosen under the previous type is discarded, because it
                    // belonged to that type.
                    quitarMaterialRecupero(datosProduccion.PdTapaSubcategoriaRecupero);

                    datosProduccion.PdTapaNombreRecupero = string.Empty;
                    datosProduccion.PdTapaCantidadRecupero = string.Empty;
                    datosProduccion.PdTapaSubcategoriaRecupero = string.Empty;
                    datosProduccion.PdTapaIndexRecupero = "-1";
                    // As in comboMaterialTapa_LostFocus, ItemsSource is cleared before Items so
                    // the two recovery items can be added directly.
                    comboMaterialTapaRecupero.ItemsSource = null;
                    comboMaterialTapaRecupero.Items.Clear();
                    comboMaterialTapaRecupero.SelectedIndex = -1;
                    campoMaterialTapaRecupero.Visibility = Visibility.Collapsed;

                    // Index 1 is the second item, "Reemplazo"; for index 0 the reset above leaves
                    // the recovery field collapsed and empty.
                    if (materialDefault == 1)
                    {
                        campoMaterialTapaRecupero.Visibility = Visibility.Visible;
                        // SelectedValue is unboxed to int, so this cast needs the material combo's
                        // value to be an int; a value of 0 or less leaves the recovery combo
                        // empty.
                        if ((int)comboMaterialTapa.SelectedValue > 0)
                        {
                            comboMaterialTapaRecupero.Items.Add("Tapa Metal");
                            comboMaterialTapaRecupero.Items.Add("Tapa Fibra");
                        } else
                        {
                            // The alert is skipped while loadInit is true, so filling the form
                            // programmatically raises no dialog.
                            if(! loadInit) MessageBox.Show("El material no cumple con las condiciones establecidas. Por favor, asegúrese de que se trate de un material nuevo y póngase en contacto con el desarrollador.", "Alerta");
                        }
                    }
                }
            }
            else
            {
                // With no type selected, the installed entry and any recovery are passed for
                // removal, but the stored material id and quantity are kept, so a later type pick
                // can record the entry again.
                quitarMaterialInstalado(datosProduccion.PdTapaIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdTapaSubcategoriaRecupero);

                // Setting the index here only repeats the current state, since this branch is
                // reached when it is already -1.
                comboMaterialTapaTipo.SelectedIndex = -1;
                datosProduccion.PdTapaTipoInstalado = string.Empty;


                // Recovery values are blanked and the index reset to "-1", as in the other
                // handlers.
                datosProduccion.PdTapaNombreRecupero = string.Empty;
                datosProduccion.PdTapaCantidadRecupero = string.Empty;
                datosProduccion.PdTapaSubcategoriaRecupero = string.Empty;
                datosProduccion.PdTapaIndexRecupero = "-1";

                comboMaterialTapaRecupero.ItemsSource = null;
                comboMaterialTapaRecupero.Items.Clear();
                comboMaterialTapaRecupero.SelectedIndex = -1;
                campoMaterialTapaRecupero.Visibility = Visibility.Collapsed;
            }
            validateItemMaterial(17);
        }

        /// <summary>
        /// Records the recovered Tapa entry for the chosen recovery item. Example: picking index 1
        /// while the material value is above 0 stores the name "Tapa Fibra", quantity "1",
        /// subcategory "9" and index "1", then adds one entry to MaterialesRecuperados.
        /// </summary>
        private void comboMaterialTapaRecupero_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialTapaRecupero.SelectedIndex > -1)
            {
                // The recovery is tracked by its item index in text form, not by the item's text.
                int materialDefault = comboMaterialTapaRecupero.SelectedIndex;

                // The stored index is reset to "-1" by the material and type handlers, so the
                // first pick after either of them always passes this test.
                if (datosProduccion.PdTapaIndexRecupero != materialDefault.ToString())
                {
                    // The stored subcategory is passed before it is replaced with the new one
                    // below.
                    quitarMaterialRecupero(datosProduccion.PdTapaSubcategoriaRecupero);

                    datosProduccion.PdTapaIndexRecupero = materialDefault.ToString();

                    // If the material value is not above 0, the name keeps its earlier content,
                    // which the resets in the other handlers leave empty.
                    if ((int)comboMaterialTapa.SelectedValue > 0)
                    {
                        // The cases follow the order in which comboMaterialTapaTipo_LostFocus adds
                        // the items: index 0 is "Tapa Metal" and index 1 is "Tapa Fibra".
                        switch (materialDefault)
                        {
                            case 0:
                                datosProduccion.PdTapaNombreRecupero = "Tapa Metal";
                                break;

                            case 1:
                                datosProduccion.PdTapaNombreRecupero = "Tapa Fibra";
                                break;
                        }
                    }

                    datosProduccion.PdTapaCantidadRecupero = "1";
                    // Quantity and subcategory are fixed strings that are parsed with int.Parse
                    // just below, so they must stay numeric.
                    datosProduccion.PdTapaSubcategoriaRecupero = "9";

                    var recuperoMaterial = new DigitationContrasteModel
                    {
                        IdProduccion = IdRegistroProduccion,
                        SubcategoriaId = int.Parse(datosProduccion.PdTapaSubcategoriaRecupero),
                        Material = datosProduccion.PdTapaNombreRecupero,
                        MaterialCantidad = int.Parse(datosProduccion.PdTapaCantidadRecupero),
                        MaterialIndex = datosProduccion.PdTapaIndexRecupero
                    };

                    // Each change of recovery item adds one entry after the old one was passed to
                    // quitarMaterialRecupero.
                    MaterialesRecuperados.Add(recuperoMaterial);

                }
            }
            else
            {
                // Uses the stored subcategory before it is blanked below.
                quitarMaterialRecupero(datosProduccion.PdTapaSubcategoriaRecupero);

                // Setting the index here only repeats the current state, since this branch is
                // reached when it is already -1.
                comboMaterialTapaRecupero.SelectedIndex = -1;
                datosProduccion.PdTapaNombreRecupero = string.Empty;
                datosProduccion.PdTapaCantidadRecupero = string.Empty;
                datosProduccion.PdTapaSubcategoriaRecupero = string.Empty;                
            }
            // 18 is the number this handler passes to validateItemMaterial, following 16 and 17 in
            // the two handlers above.
            validateItemMaterial(18);
        }

        /// <summary>
        /// Shows or hides the required-field labels of the twelve numbered rows. It does nothing
        /// while loadInit is set. A row's labels are only shown when campo is that row's number;
        /// the other rows' labels are hidden.
        /// </summary>
        private void validateItemMaterialNorte(int campo)
        {
            // While loadInit is true no label changes, so labels keep whatever visibility they
            // had.
            if (!loadInit)
            {
                // The id label shows when the combo has a selection but the stored id is still
                // empty.
                if (this.comboMaterial01.SelectedIndex > -1 && this.datosProduccion.PdMaterial01IdMaterialInstalado == string.Empty && campo == 1)
                {
                    this.errorMessageMaterial01.Visibility = Visibility.Visible;
                } else
                {
                    this.errorMessageMaterial01.Visibility = Visibility.Hidden;
                }

                // The quantity label shows when the box is empty or no quantity is stored, as long
                // as the combo has a selection. Example: after txtMaterial01Cantidad_LostFocus
                // rejects an amount it empties the box, so with campo 1 this label stays visible
                // with the "NO DiSPONIBLE" text it was given.
                if ((txtMaterial01Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial01CantidadInstalado == string.Empty) && this.comboMaterial01.SelectedIndex > -1 && campo == 1)
                {
                    this.errorMessageMaterial01Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial01Cantidad.Visibility = Visibility.Hidden;
                }

                // Rows 2 to 12 repeat the two checks of row 1 with their own controls and row
                // number; a change to the rule has to be made in every block.
                if (this.comboMaterial02.SelectedIndex > -1 && this.datosProduccion.PdMaterial02IdMaterialInstalado == string.Empty && campo == 2)
                {
                    this.errorMessageMaterial02.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial02.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial02Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial02CantidadInstalado == string.Empty) && this.comboMaterial02.SelectedIndex > -1 && campo == 2)
                {
                    this.errorMessageMaterial02Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial02Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial03.SelectedIndex > -1 && this.datosProduccion.PdMaterial03IdMaterialInstalado == string.Empty && campo == 3)
                {
                    this.errorMessageMaterial03.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial03.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial03Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial03CantidadInstalado == string.Empty) && this.comboMaterial03.SelectedIndex > -1 && campo == 3)
                {
                    this.errorMessageMaterial03Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial03Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial04.SelectedIndex > -1 && this.datosProduccion.PdMaterial04IdMaterialInstalado == string.Empty && campo == 4)
                {
                    this.errorMessageMaterial04.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial04.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial04Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial04CantidadInstalado == string.Empty) && this.comboMaterial04.SelectedIndex > -1 && campo == 4)
                {
                    this.errorMessageMaterial04Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial04Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial05.SelectedIndex > -1 && this.datosProduccion.PdMaterial05IdMaterialInstalado == string.Empty && campo == 5)
                {
                    this.errorMessageMaterial05.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial05.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial05Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial05CantidadInstalado == string.Empty) && this.comboMaterial05.SelectedIndex > -1 && campo == 5)
                {
                    this.errorMessageMaterial05Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial05Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial06.SelectedIndex > -1 && this.datosProduccion.PdMaterial06IdMaterialInstalado == string.Empty && campo == 6)
                {
                    this.errorMessageMaterial06.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial06.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial06Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial06CantidadInstalado == string.Empty) && this.comboMaterial06.SelectedIndex > -1 && campo == 6)
                {
                    this.errorMessageMaterial06Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial06Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial07.SelectedIndex > -1 && this.datosProduccion.PdMaterial07IdMaterialInstalado == string.Empty && campo == 7)
                {
                    this.errorMessageMaterial07.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial07.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial07Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial07CantidadInstalado == string.Empty) && this.comboMaterial07.SelectedIndex > -1 && campo == 7)
                {
                    this.errorMessageMaterial07Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial07Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial08.SelectedIndex > -1 && this.datosProduccion.PdMaterial08IdMaterialInstalado == string.Empty && campo == 8)
                {
                    this.errorMessageMaterial08.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial08.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial08Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial08CantidadInstalado == string.Empty) && this.comboMaterial08.SelectedIndex > -1 && campo == 8)
                {
                    this.errorMessageMaterial08Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial08Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial09.SelectedIndex > -1 && this.datosProduccion.PdMaterial09IdMaterialInstalado == string.Empty && campo == 9)
                {
                    this.errorMessageMaterial09.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial09.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial09Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial09CantidadInstalado == string.Empty) && this.comboMaterial09.SelectedIndex > -1 && campo == 9)
                {
                    this.errorMessageMaterial09Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial09Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial10.SelectedIndex > -1 && this.datosProduccion.PdMaterial10IdMaterialInstalado == string.Empty && campo == 10)
                {
                    this.errorMessageMaterial10.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial10.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial10Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial10CantidadInstalado == string.Empty) && this.comboMaterial10.SelectedIndex > -1 && campo == 10)
                {
                    this.errorMessageMaterial10Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial10Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial11.SelectedIndex > -1 && this.datosProduccion.PdMaterial11IdMaterialInstalado == string.Empty && campo == 11)
                {
                    this.errorMessageMaterial11.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial11.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial11Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial11CantidadInstalado == string.Empty) && this.comboMaterial11.SelectedIndex > -1 && campo == 11)
                {
                    this.errorMessageMaterial11Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial11Cantidad.Visibility = Visibility.Hidden;
                }

                if (this.comboMaterial12.SelectedIndex > -1 && this.datosProduccion.PdMaterial12IdMaterialInstalado == string.Empty && campo == 12)
                {
                    this.errorMessageMaterial12.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial12.Visibility = Visibility.Hidden;
                }

                if ((txtMaterial12Cantidad.Text.Length == 0 || this.datosProduccion.PdMaterial12CantidadInstalado == string.Empty) && this.comboMaterial12.SelectedIndex > -1 && campo == 12)
                {
                    this.errorMessageMaterial12Cantidad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.errorMessageMaterial12Cantidad.Visibility = Visibility.Hidden;
                }
            }            
        }

        /// <summary>
        /// Empties the stored id, type and quantity of row campo, blanks its quantity box and puts
        /// its quantity label back to the default text, collapsed. Only the row whose number equals
        /// campo changes; any other value of campo, or any call while loadInit is true, changes
        /// nothing. It does not touch the row's combo or MaterialesInstalados.
        /// </summary>
        private void LimpiarCamposItemMaterialesNorte(int campo)
        {
            if (!loadInit)
            {
                if (1 == campo)
                {
                    datosProduccion.PdMaterial01IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial01TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial01CantidadInstalado = string.Empty;
                    errorMessageMaterial01Cantidad.Visibility = Visibility.Collapsed;
                    // The default text is restored because the quantity handler may have replaced
                    // it with a "NO DiSPONIBLE" message.
                    errorMessageMaterial01Cantidad.Text = "*Campo requerido";
                    // Blanking the box lets validateItemMaterialNorte treat the row's quantity as
                    // missing.
                    txtMaterial01Cantidad.Text = string.Empty;
                }
                if (2 == campo)
                {
                    datosProduccion.PdMaterial02IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial02TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial02CantidadInstalado = string.Empty;
                    errorMessageMaterial02Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial02Cantidad.Text = "*Campo requerido";
                    txtMaterial02Cantidad.Text = string.Empty;
                }
                if (3 == campo)
                {
                    datosProduccion.PdMaterial03IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial03TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial03CantidadInstalado = string.Empty;
                    errorMessageMaterial03Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial03Cantidad.Text = "*Campo requerido";
                    txtMaterial03Cantidad.Text = string.Empty;
                }
                if (4 == campo)
                {
                    datosProduccion.PdMaterial04IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial04TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial04CantidadInstalado = string.Empty;
                    errorMessageMaterial04Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial04Cantidad.Text = "*Campo requerido";
                    txtMaterial04Cantidad.Text = string.Empty;
                }
                if (5 == campo)
                {
                    datosProduccion.PdMaterial05IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial05TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial05CantidadInstalado = string.Empty;
                    errorMessageMaterial05Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial05Cantidad.Text = "*Campo requerido";
                    txtMaterial05Cantidad.Text = string.Empty;
                }
                if (6 == campo)
                {
                    datosProduccion.PdMaterial06IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial06TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial06CantidadInstalado = string.Empty;
                    errorMessageMaterial06Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial06Cantidad.Text = "*Campo requerido";
                    txtMaterial06Cantidad.Text = string.Empty;
                }
                if (7 == campo)
                {
                    datosProduccion.PdMaterial07IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial07TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial07CantidadInstalado = string.Empty;
                    errorMessageMaterial07Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial07Cantidad.Text = "*Campo requerido";
                    txtMaterial07Cantidad.Text = string.Empty;
                }
                if (8 == campo)
                {
                    datosProduccion.PdMaterial08IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial08TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial08CantidadInstalado = string.Empty;
                    errorMessageMaterial08Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial08Cantidad.Text = "*Campo requerido";
                    txtMaterial08Cantidad.Text = string.Empty;
                }
                if (9 == campo)
                {
                    datosProduccion.PdMaterial09IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial09TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial09CantidadInstalado = string.Empty;
                    errorMessageMaterial09Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial09Cantidad.Text = "*Campo requerido";
                    txtMaterial09Cantidad.Text = string.Empty;
                }
                if (10 == campo)
                {
                    datosProduccion.PdMaterial10IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial10TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial10CantidadInstalado = string.Empty;
                    errorMessageMaterial10Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial10Cantidad.Text = "*Campo requerido";
                    txtMaterial10Cantidad.Text = string.Empty;
                }
                if (11 == campo)
                {
                    datosProduccion.PdMaterial11IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial11TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial11CantidadInstalado = string.Empty;
                    errorMessageMaterial11Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial11Cantidad.Text = "*Campo requerido";
                    txtMaterial11Cantidad.Text = string.Empty;
                }
                if (12 == campo)
                {
                    datosProduccion.PdMaterial12IdMaterialInstalado = string.Empty;
                    datosProduccion.PdMaterial12TipoInstalado = string.Empty;
                    datosProduccion.PdMaterial12CantidadInstalado = string.Empty;
                    errorMessageMaterial12Cantidad.Visibility = Visibility.Collapsed;
                    errorMessageMaterial12Cantidad.Text = "*Campo requerido";
                    txtMaterial12Cantidad.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// When a combo gets a value, each other combo in comboMateriales holding the same value is
        /// deselected, and the row of the first one found is cleared with
        /// LimpiarCamposItemMaterialesNorte.
        /// </summary>
        private void ComboMaterial_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Obtén el ComboBox que disparó el evento
            ComboBox selectedCombo = sender as ComboBox;

            // sender as ComboBox gives null for any other sender, and the handler then does
            // nothing.
            if (selectedCombo != null)
            {
                // Recupera el valor seleccionado
                string selectedValue = selectedCombo.SelectedValue?.ToString();

                // An empty or null value stops here; if this handler is also attached to the other
                // combos, the deselection made in the loop below reaches it with a null value and
                // ends at this test.
                if (!string.IsNullOrEmpty(selectedValue))
                {
                    // Itera sobre otros ComboBox para deseleccionar coincidencias
                    foreach (var otherCombo in comboMateriales.Where(c => c != selectedCombo && c.SelectedValue?.ToString() == selectedValue))
                    {
                        // The Where is evaluated lazily, so each combo is tested when the loop
                        // reaches it.
                        otherCombo.SelectedIndex = -1; // Deselecciona
                        // The row number comes from the digits in the control's Name, not from its
                        // position in comboMateriales.
                        string selectName = otherCombo.Name;
                        // The tests run from "12" down to "1" because shorter patterns also match
                        // longer names: "comboMaterial12" contains "1" and "2", and
                        // "comboMaterial10" contains "1". Example: "comboMaterial02" fails "12",
                        // "11", "10" and the digits 9 to 3, then matches "2".
                        if (!(selectName.IndexOf("12", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(12);
                            // break leaves the foreach itself, not only this test, so no combo
                            // after the first match is examined.
                            break;
                        }
                        if (!(selectName.IndexOf("11", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(11);
                            break;
                        }
                        if (!(selectName.IndexOf("10", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(10);
                            break;
                        }
                        if (!(selectName.IndexOf("9", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(9);
                            break;
                        }
                        if (!(selectName.IndexOf("8", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(8);
                            break;
                        }
                        if (!(selectName.IndexOf("7", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(7);
                            break;
                        }
                        if (!(selectName.IndexOf("6", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(6);
                            break;
                        }
                        if (!(selectName.IndexOf("5", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(5);
                            break;
                        }
                        if (!(selectName.IndexOf("4", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(4);
                            break;
                        }
                        if (!(selectName.IndexOf("3", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(3);
                            break;
                        }
                        if (!(selectName.IndexOf("2", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(2);
                            break;
                        }
                        if (!(selectName.IndexOf("1", StringComparison.Ordinal) < 0))
                        {
                            LimpiarCamposItemMaterialesNorte(1);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores row 1's material id, sets its type to "0" and empties its stored quantity; no
        /// entry is added here, since txtMaterial01Cantidad_LostFocus adds it once a quantity
        /// passes the stock check.
        /// </summary>
        private void comboMaterial01_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial01.SelectedIndex > -1)
            {
                // SelectedValue holds the material id, compared as text with the stored value.
                string materialDefault = comboMaterial01.SelectedValue.ToString();

                if (datosProduccion.PdMaterial01IdMaterialInstalado != materialDefault)
                {
                    // Called with the old id before it is replaced.
                    quitarMaterialInstalado(datosProduccion.PdMaterial01IdMaterialInstalado);

                    datosProduccion.PdMaterial01IdMaterialInstalado = materialDefault;
                    // With the stored quantity empty, the quantity handler sees any amount in the
                    // box as changed and checks it against the stock of the new material.
                    datosProduccion.PdMaterial01CantidadInstalado = string.Empty;
                    // Type is set to "0" here; in the shown code no handler sets another type for
                    // rows 1 and 2.
                    datosProduccion.PdMaterial01TipoInstalado = "0";
                }
            }
            else
            {
                // With nothing selected, the old id is passed before all three values are blanked.
                quitarMaterialInstalado(datosProduccion.PdMaterial01IdMaterialInstalado);

                datosProduccion.PdMaterial01IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial01CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial01TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(1);
        }

        /// <summary>
        /// Checks the quantity typed for row 1 against the stock returned by
        /// myRepository.ValidateMaterialDisponible for the inspector and material, and records an
        /// installed entry only when the stock covers it. Example: with 5 available, "3" is stored
        /// and added to MaterialesInstalados, while "7" empties the box and the stored quantity and
        /// sets the label to "*(7) NO DiSPONIBLE".
        /// </summary>
        private void txtMaterial01Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {           
            // The conditions short-circuit from left to right, so double.TryParse only runs on
            // non-empty text. Non-numeric text, or a zero or negative amount, falls to the else
            // branch.
            if (comboMaterial01.SelectedIndex > -1 && txtMaterial01Cantidad.Text.Length > 0 && double.TryParse(txtMaterial01Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                // The trimmed text is both compared and stored, so " 3" and "3" count as the same
                // amount; double.TryParse above also accepts the surrounding spaces.
                string materialDefault = txtMaterial01Cantidad.Text.Trim().ToString();
                // An amount equal to the stored one is not checked or added again.
                if (datosProduccion.PdMaterial01CantidadInstalado != materialDefault)
                {
                    // The old value is passed before the stock check, so this happens whether the
                    // new amount is accepted or rejected.
                    quitarMaterialInstalado(datosProduccion.PdMaterial01IdMaterialInstalado);

                    // int.Parse needs the id stored by comboMaterial01_LostFocus; an empty id
                    // would throw FormatException.
                    var m = new DigitationContrasteModel
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial01IdMaterialInstalado)
                    };

                    double cantidadMaterialDisponible = myRepository.ValidateMaterialDisponible(m, IdRegistroProduccion);
                    double materialDisponible = double.Parse(materialDefault);
                    // The amount may equal the stock but not exceed it, and the stock must be
                    // above zero: 5 of 5 passes, 6 of 5 fails, and any amount fails when the stock
                    // is 0.
                    if (cantidadMaterialDisponible >= materialDisponible && cantidadMaterialDisponible > 0)
                    {
                        datosProduccion.PdMaterial01CantidadInstalado = materialDefault;
                        // MaterialCantidad takes the amount as double here, so fractional amounts
                        // are kept, while the Tapa group always records 1.
                        var m2 = new DigitationContrasteModel
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial01IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial01CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial01TipoInstalado
                        };
                        MaterialesInstalados.Add(m2);
                        // Collapsing the label and restoring its default text undoes any earlier
                        // "NO DiSPONIBLE" message.
                        errorMessageMaterial01Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial01Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The label shows the rejected amount, and validateItemMaterialNorte(1)
                        // below keeps it visible because the box is emptied next.
                        errorMessageMaterial01Cantidad.Text = "*" + "(" + materialDefault + ")" + " NO DiSPONIBLE";
                        errorMessageMaterial01Cantidad.Visibility = Visibility.Visible;
                        txtMaterial01Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial01CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // Reached when no material is selected or the text is empty, not a number, zero or
                // negative. The label is made visible, but validateItemMaterialNorte(1) then hides
                // it again when no material is selected, unless loadInit is true.
                quitarMaterialInstalado(datosProduccion.PdMaterial01IdMaterialInstalado);
                errorMessageMaterial01Cantidad.Visibility = Visibility.Visible;
                txtMaterial01Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial01CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(1);
        }

        /// <summary>
        /// Same steps as comboMaterial01_LostFocus, applied to row 2's combo and values and
        /// followed by validateItemMaterialNorte(2).
        /// </summary>
        private void comboMaterial02_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial02.SelectedIndex > -1)
            {
                string materialDefault = comboMaterial02.SelectedValue.ToString();

                // As in row 1, reselecting the same material changes nothing.
                if (datosProduccion.PdMaterial02IdMaterialInstalado != materialDefault)
                {
                    // The old id is passed before it is replaced.
                    quitarMaterialInstalado(datosProduccion.PdMaterial02IdMaterialInstalado);

                    datosProduccion.PdMaterial02IdMaterialInstalado = materialDefault;
                    // Emptying the quantity forces row 2's quantity to be checked again against
                    // the new material's stock.
                    datosProduccion.PdMaterial02CantidadInstalado = string.Empty;
                    datosProduccion.PdMaterial02TipoInstalado = "0";
                }
            }
            else
            {
                // With nothing selected, the old id is passed before the values are blanked.
                quitarMaterialInstalado(datosProduccion.PdMaterial02IdMaterialInstalado);

                datosProduccion.PdMaterial02IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial02CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial02TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(2);
        }
    }
}
