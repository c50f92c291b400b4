/*
 * Edits, for one Acna, which fields are marked Efectivo and NoEfectivo, and which export type goes
 * with each of the three export kinds. The constructor first seeds any missing data: an export
 * configuration row with ids 1, 2 and 3, and ten field rows. It then fills the three combos,
 * selects the stored ids and builds one grid row of checkboxes per field. Each checkbox change
 * writes its field row straight to the repository, and each combo change saves the whole export
 * configuration, so changes are stored as they are made. Cancel or Escape reopens the client's
 * list window and closes this one.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Interaction logic for ConfigurationFormEditConfigurationCamposView.xaml
    /// </summary>
    public partial class ConfigurationFormEditConfigurationCamposView : Window
    {
        /// <summary>
        /// Client id, used only to reopen ConfigurationFormListClientesNormasView for the same
        /// client on cancel.
        /// </summary>
        private int IdCliente;
        /// <summary>
        /// Key for every repository read and write in this window.
        /// </summary>
        private int IdAcna;
        private IConfigurationConfigurationCamposRepository myRepository;
        /// <summary>
        /// Field rows loaded by CargarDatosDesdeBD; each checkbox's handlers edit the model object
        /// from this list in place.
        /// </summary>
        private ObservableCollection<ConfigurationConfigurationCamposModel> datos;



        /// <summary>
        /// Win32 SendMessage, used by pnlControlerBar_MouseLeftButtonDown to start dragging the
        /// window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);


        public ConfigurationFormEditConfigurationCamposView(int idCliente, int _idAcna)
        {
            InitializeComponent();

            myRepository = new ConfigurationConfigurationCamposRepository();
            IdCliente = idCliente;
            IdAcna = _idAcna;


            ConfigurationConfigurationCamposModel pModel = new ConfigurationConfigurationCamposModel();

            // When no export configuration exists for this Acna yet, one is stored with ids 1, 2
            // and 3 so the combos below have values to select.
            var myEntidad = myRepository.GetByConfigExport(IdAcna);
            if (myEntidad == null)
            {
                pModel.Acna = IdAcna;
                pModel.ExportacionSemanalId = 1;
                pModel.ExportacionImpedimentosId = 2;
                pModel.ExportacionFueraDeClaseId = 3;
                myRepository.AddConfiguracionExport(pModel);

            }



            var camposPorAcna = myRepository.GetByAll(IdAcna);


            // Field rows are seeded only when the Acna has none at all; a partial set is left as
            // it is.
            if (camposPorAcna.Count == 0)
            {

                // Seeds fields 1 to 10 with Efectivo "1" and NoEfectivo "1", except fields 7 and
                // 9, whose NoEfectivo is "2"; these are the two fields whose NoEfectivo checkbox
                // CargarDatosDesdeBD disables.
                for (int i = 1; i <= 10; i++)
                {
                    string valorE = "1";
                    string valorN = "1";

                    switch (i)
                    {
                        case 7:
                            valorN = "2";
                            break;
                        case 9:
                            valorN = "2";
                            break;
                    }

                    myRepository.AddConfigurationCampos(IdAcna, i, valorE, valorN);
                }
            }




            // Each combo gets the options for its export kind, "1", "2" or "3"; a null result
            // leaves that combo without items.
            var comboExportacionSemanal = myRepository.GetByConfiguracionExport("1");
            if (comboExportacionSemanal != null)
            {
                this.comboExportacionSemanal.ItemsSource = comboExportacionSemanal;
            }

            var comboExportacionImpedimentos = myRepository.GetByConfiguracionExport("2");
            if (comboExportacionImpedimentos != null)
            {
                this.comboExportacionImpedimentos.ItemsSource = comboExportacionImpedimentos;
            }

            var comboExportacionFueraDeClase = myRepository.GetByConfiguracionExport("3");
            if (comboExportacionFueraDeClase != null)
            {
                this.comboExportacionFueraDeClase.ItemsSource = comboExportacionFueraDeClase;
            }

            // Read again because the row may have just been inserted above; setting SelectedValue
            // picks the item whose value equals the stored id.
            var currentConfigr = myRepository.GetByConfigExport(IdAcna);

            if (currentConfigr != null)
            {
                this.comboExportacionSemanal.SelectedValue = currentConfigr.ExportacionSemanalId;
                this.comboExportacionImpedimentos.SelectedValue = currentConfigr.ExportacionImpedimentosId;
                this.comboExportacionFueraDeClase.SelectedValue = currentConfigr.ExportacionFueraDeClaseId;
            }


            CargarDatosDesdeBD();


            // All loading has finished synchronously by this point, so the loading panel and
            // message images are hidden and the save button is shown.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }      
        
        private void pnlControlerBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sends a non-client left-button-down on the caption area, which makes Windows drag
            // the window as if by its title bar.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        } 
        
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape behaves exactly like the cancel button; the null arguments are not read.
                btnCancelar_Click(null, null);
            }
        }
        
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the list of this client's entries, identified by IdCliente.
            ConfigurationFormListClientesNormasView listClientes = new ConfigurationFormListClientesNormasView(IdCliente);

            // Setting Topmost on and then off brings the new window to the front without keeping
            // it above other windows.
            listClientes.Topmost = true;
            listClientes.Topmost = false;
            listClientes.Show();
            this.Close();
        }
        
        

        private void CargarDatosDesdeBD()
        {
            // Builds three controls per field row and places them in grid row i + 1, adding one
            // RowDefinition per field, so row 0 holds none of these controls.
            datos = myRepository.GetByAll(IdAcna);

            for (int i = 0; i < datos.Count; i++)
            {
                var fila = datos[i];

                var campoTxt = new TextBlock
                {
                    Style = (Style)this.FindResource("MaterialDesignCaptionTextBlock"),
                    Text = fila.Campo,
                    Foreground = new SolidColorBrush(Color.FromRgb(133, 146, 158)),
                    FontSize = 14
                };

                // IsChecked is set in the initializer, before the Checked and Unchecked handlers
                // are attached, so loading the stored values does not trigger saves. Efectivo can
                // be changed only from the fifth field on: for i = 3 (field 4), 4 > 4 is false and
                // the box is disabled.
                var efectivoCheckBox = new CheckBox
                {
                    Style = (Style)this.FindResource("MaterialDesignActionLightToggleButton"),
                    IsChecked = fila.Efectivo == "1",
                    BorderBrush = new SolidColorBrush(Color.FromRgb(197, 200, 204)),
                    IsEnabled = (i + 1) > 4,
                    BorderThickness = new Thickness(0, 0, 0, 1.5),
                    Name = "checkEfectivo_" + i.ToString()
                };

                // NoEfectivo can be changed for fields 1 to 6, 8 and 10; for i = 6 (field 7), none
                // of the three tests holds, so the box is disabled.
                var noEfectivoCheckBox = new CheckBox
                {
                    Style = (Style)this.FindResource("MaterialDesignActionLightToggleButton"),
                    IsChecked = fila.NoEfectivo == "1",
                    BorderBrush = new SolidColorBrush(Color.FromRgb(197, 200, 204)),
                    IsEnabled = (i + 1) <= 6 || (i + 1) == 8 || (i + 1) == 10,
                    BorderThickness = new Thickness(0, 0, 0, 1.5),
                    Name = "checkNoEfectivo_" + i.ToString()
                };

                // fila is declared inside the loop, so each lambda keeps its own row rather than
                // the last one.
                efectivoCheckBox.Checked += (sender, e) => CheckBox_Checked(sender, e, fila, true);
                efectivoCheckBox.Unchecked += (sender, e) => CheckBox_Unchecked(sender, e, fila, true);

                noEfectivoCheckBox.Checked += (sender, e) => CheckBox_Checked(sender, e, fila, false);
                noEfectivoCheckBox.Unchecked += (sender, e) => CheckBox_Unchecked(sender, e, fila, false);

                myCampos.RowDefinitions.Add(new RowDefinition());

                // Agregamos el contenido al Grid
                Grid.SetColumn(campoTxt, 0);
                Grid.SetRow(campoTxt, i + 1);
                myCampos.Children.Add(campoTxt);

                Grid.SetColumn(efectivoCheckBox, 1);
                Grid.SetRow(efectivoCheckBox, i + 1);
                myCampos.Children.Add(efectivoCheckBox);

                Grid.SetColumn(noEfectivoCheckBox, 2);
                Grid.SetRow(noEfectivoCheckBox, i + 1);
                myCampos.Children.Add(noEfectivoCheckBox);


            }
        }


        /// <summary>
        /// Marking a box stores "1" in the matching column and saves the whole row with Edit; the
        /// repository is created anew on each call.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e, ConfigurationConfigurationCamposModel fila, bool isEfectivoCheckBox)
        {
            myRepository = new ConfigurationConfigurationCamposRepository();
            CheckBox checkBox = (CheckBox)sender;

            // Aquí manejas el evento de cuando se marca el CheckBox
            if (isEfectivoCheckBox)
            {
                // Acción específica para CheckBox1
                fila.Efectivo = "1";
            }
            else
            {
                // Acción específica para CheckBox2
                fila.NoEfectivo = "1";
            }

            myRepository.Edit(fila);
        }

        /// <summary>
        /// Clearing a box stores "2", not an empty value, matching the "1"/"2" encoding used by the
        /// seed data.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e, ConfigurationConfigurationCamposModel fila, bool isEfectivoCheckBox)
        {
            myRepository = new ConfigurationConfigurationCamposRepository();
            CheckBox checkBox = (CheckBox)sender;

            if (isEfectivoCheckBox)
            {
                // Acción específica para CheckBox1
                fila.Efectivo = "2";
            }
            else
            {
                // Acción específica para CheckBox2
                fila.NoEfectivo = "2";
            }

            myRepository.Edit(fila);
        }


        /// <summary>
        /// Runs on a change in any of the three combos and saves all three selections together,
        /// updating the Acna's export configuration if it exists or adding it otherwise.
        /// </summary>
        private void comboConfiguracionExportacion_Change(object sender, SelectionChangedEventArgs e)
        {

            myRepository = new ConfigurationConfigurationCamposRepository();

            ConfigurationConfigurationCamposModel myModel = new ConfigurationConfigurationCamposModel();
            // Nothing is saved while any combo has no selection. SelectedValue is the item's
            // ExportacionTipoId through SelectedValuePath.
            if (comboExportacionSemanal.SelectedIndex > -1 && comboExportacionImpedimentos.SelectedIndex > -1 && comboExportacionFueraDeClase.SelectedIndex > -1)
            {
                myModel.Acna = IdAcna;
                // int.Parse expects each SelectedValue to print as a whole number; any other text
                // throws FormatException.
                myModel.ExportacionSemanalId = int.Parse(comboExportacionSemanal.SelectedValue.ToString());
                myModel.ExportacionImpedimentosId = int.Parse(comboExportacionImpedimentos.SelectedValue.ToString());
                myModel.ExportacionFueraDeClaseId = int.Parse(comboExportacionFueraDeClase.SelectedValue.ToString());

                // Existence is checked again at save time, so the row is edited rather than added
                // a second time.
                var myEntidad = myRepository.GetByConfigExport(IdAcna);
                if (myEntidad != null)
                {
                    myRepository.EditConfiguracionExport(myModel);
                }
                else
                {
                    myRepository.AddConfiguracionExport(myModel);
                }
            }
        }


    }
}
