/*
 * Handles saving of the contrast-registration window. The save click first runs each field's
 * focus-loss or selection handler. Unless State_temp is set, it then checks every required or
 * visible control against the matching value in datosProduccion, stopping at the first mismatch
 * with an error box. On success it sets PdRealizado and calls cambiarTamanioVentana("save").
 * worker_DoWork does the storage step on the dispatcher thread: it edits an existing production
 * record or adds one, then records installed materials, and recovered materials for client 2.
 * State is shared through datosProduccion, IdCliente, campoRequeridoPorCliente, State_temp and the
 * StateAdd, StateEdit and StateText fields.
 */
using ClosedXML.Excel;
using SyteZo.Models;
using SyteZo.Repositories;
using SyteZo.ViewModel;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteView.xaml
    /// </summary>

    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Save button handler. It runs in two phases: it calls the field handlers in form order,
        /// then validates in the same order. Every handler gets a null sender and null args, so any
        /// handler listed here must not read either one. Validation returns at the first failing
        /// field, so the user sees one message per click. Any later fields stay unchecked until
        /// that one is corrected.
        /// </summary>
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            #region LostFocus of Campos
            //Datos de campo
            txtFechaContraste_LostFocus(null, null);
            // Date, start time, end time, inspector, assistant and certificate handlers run for
            // every client, whatever campoRequeridoPorCliente holds.
            txtHoraInicio_LostFocus(null, null);
            txtHoraFin_LostFocus(null, null);
            comboInspector_LostFocus(null, null);
            comboAsistente_LostFocus(null, null);
            txtCertificado_LostFocus(null, null);

            // Meter-box handlers run only when the client needs the extra fields and the meter-box
            // section is shown. A hidden section never has its handlers run.
            if (campoRequeridoPorCliente)
            {
                if (itemCajaPortamedidor.Visibility == Visibility.Visible)
                {
                    comboUbicacionCajaPortamedidor_LostFocus(null, null);
                    comboEstadoCajaPortamedidor_LostFocus(null, null);
                    comboTipoCajaPortamedidor_LostFocus(null, null);
                    txtPrecintoCajaPortamedidor_LostFocus(null, null);
                    comboProteccionCajaPortamedidor_LostFocus(null, null);
                }
            }

            //Datos de medidor retirado
            comboMarcaRetirado_LostFocus(null, null);
            // For the retired meter, brand, reading, phase and serie run for every client. Model,
            // voltage, current range, wires, year and accuracy class run only when
            // campoRequeridoPorCliente is true.
            if (campoRequeridoPorCliente)
            {
                comboModeloRetirado_LostFocus(null, null);
                txtTensionRetirado_LostFocus(null, null);
                comboCorrienteMinRetirado_LostFocus(null, null);
                comboCorrienteMaxRetirado_LostFocus(null, null);
            }
            txtLecturaRetirado_LostFocus(null, null);
            if (campoRequeridoPorCliente)
            {
                comboHilosRetirado_LostFocus(null, null);
                txtAnioFabricacionRetirado_LostFocus(null, null);
            }
            comboFaseRetirado_LostFocus(null, null);
            if (campoRequeridoPorCliente)
            {
                comboClaseRetirado_LostFocus(null, null);
            }
            txtSerieRetirado_LostFocus(null, null);

            if (campoRequeridoPorCliente)
            {
                // Retired-meter seal handlers are skipped for clients 2 and 4 even when the extra
                // fields are required. For other clients, all five seal handlers run.
                if (IdCliente != 2 && IdCliente!=4)
                {
                    txtPrecintoTipoRetirado_LostFocus(null, null);
                    txtPrecintoColorRetirado_LostFocus(null, null);

                    txtPrecintoRetirado1_LostFocus(null, null);
                    txtPrecintoRetirado2_LostFocus(null, null);
                    txtPrecintoRetirado3_LostFocus(null, null);
                }
            }
            

            //Datos de medidor instalado
            comboMarcaInstalado_LostFocus(null, null);
            // The installed meter follows the same split as the retired one. Model, voltage and
            // current range run only when campoRequeridoPorCliente is true.
            if (campoRequeridoPorCliente)
            {
                comboModeloInstalado_LostFocus(null, null);
                txtTensionInstalado_LostFocus(null, null);
                comboCorrienteMinInstalado_LostFocus(null, null);
                comboCorrienteMaxInstalado_LostFocus(null, null);
            }

            // The installed-meter reading handler is skipped for clients 2 and 4 whether or not
            // extra fields are required. Its later check also depends on the textbox being
            // visible.
            if (IdCliente != 2 && IdCliente != 4)
            {
                txtLecturaInstalado_LostFocus(null, null);
            }
            if (campoRequeridoPorCliente)
            {
                comboHilosInstalado_LostFocus(null, null);
                txtAnioFabricacionInstalado_LostFocus(null, null);
            }
            comboFaseInstalado_LostFocus(null, null);

            if (campoRequeridoPorCliente)
            {
                comboClaseInstalado_LostFocus(null, null);
            }
            txtSerieInstalado_LostFocus(null, null);

            if (campoRequeridoPorCliente)
            {
                if (IdCliente != 2 && IdCliente != 4)
                {
                    txtPrecintoTipoInstalado_LostFocus(null, null);
                    txtPrecintoColorInstalado_LostFocus(null, null);

                    txtPrecintoInstalado1_LostFocus(null, null);
                    txtPrecintoInstalado2_LostFocus(null, null);
                    txtPrecintoInstalado3_LostFocus(null, null);
                }
            }
            //Datos materiales instalados
            itemMedidor_LostFocus(null, null);

            // The material handlers run only when campoRequeridoPorCliente is false. Screw and
            // anti-theft screw go through their SelectionChanged handlers, not LostFocus. The
            // material checks further down read datosProduccion whatever this flag holds.
            if (!campoRequeridoPorCliente)
            {
                comboMaterialTornillo_SelectionChanged(null, null);
                comboMaterialAntirrobo_SelectionChanged(null, null);
                comboMaterialMica_LostFocus(null, null);
                comboMaterialRiel_LostFocus(null, null);
                comboMaterialLoza_LostFocus(null, null);
                comboMaterialLozaTipo_LostFocus(null, null);
                comboMaterialLozaRecupero_LostFocus(null, null);
                comboMaterialFusible_LostFocus(null, null);
                comboMaterialFusibleTipo_LostFocus(null, null);
                comboMaterialFusibleRecupero_LostFocus(null, null);
                txtMaterialFusibleCantidadRecupero_LostFocus(null, null);
                comboMaterialCerradura_LostFocus(null, null);
                comboMaterialTablero_LostFocus(null, null);
                comboMaterialConductor_LostFocus(null, null);
                comboMaterialITM_LostFocus(null, null);
                comboMaterialITMTipo_LostFocus(null, null);
                comboMaterialITMRecupero_LostFocus(null, null);
                comboMaterialTapa_LostFocus(null, null);
                comboMaterialTapaTipo_LostFocus(null, null);
                comboMaterialTapaRecupero_LostFocus(null, null);
            }

            //Observación
            txtObservacion_LostFocus(null, null);


            // Visibility of txtUsuarioPresente alone decides whether the name, DNI and
            // relationship handlers of the person present run.
            if (txtUsuarioPresente.Visibility == Visibility.Visible)
            {
                txtUsuarioPresente_LostFocus(null, null);
                txtUsuarioPresenteDni_LostFocus(null, null);
                txtUsuarioPresenteParentesco_LostFocus(null, null);
            }

            #endregion

            // When State_temp is true, every check below is skipped and PdRealizado is left
            // unchanged. Execution still reaches the reset of State_temp and the resize call at
            // the end.
            if (State_temp == false)
            {
                // The check is an exact ordinal string compare. If the stored date were
                // "05/03/2023" and the box held "5/03/2023", save would stop here even though both
                // name the same day.
                if (txtFechaContraste.Text.Length == 0 || (txtFechaContraste.Text != datosProduccion.PdFechaContraste))
                {
                    MessageBox.Show("Campo de Fecha De Contraste está vacío o es incorrecta. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    // Start and end times are checked only for clients with extra fields, and only
                    // when their panels are visible. A hidden time panel never blocks saving.
                    if (campoHoraInicio.Visibility == Visibility.Visible && (txtHoraInicio.Text.Length == 0 || txtHoraInicio.Text != datosProduccion.PdHoraInicio))
                    {
                        MessageBox.Show("Campo de Hora De Inicio está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (campoHoraFin.Visibility == Visibility.Visible && (txtHoraFin.Text.Length == 0 || txtHoraFin.Text != datosProduccion.PdHoraFin))
                    {
                        MessageBox.Show("Campo de Hora De Fin está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                // SelectedIndex < 0 is tested first so that, with no selection, the ||
                // short-circuits before SelectedValue.ToString() is reached. The inspector is
                // compared by SelectedValue against PdCuadrilla, not by display text.
                if (comboInspector.SelectedIndex < 0 || (comboInspector.SelectedValue.ToString() != datosProduccion.PdCuadrilla))
                {
                    MessageBox.Show("Campo de Inspector está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (txtInspectorDni.Text.Length == 0 || (txtInspectorDni.Text != datosProduccion.PdInspectorDni))
                {
                    MessageBox.Show("Campo de DNI De Inspector está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    // The assistant is compared by the combo's display Text against the stored
                    // full name. The inspector is compared by value, so changing the assistant's
                    // display format would break this match.
                    if (comboAsistente.SelectedIndex < 0 || (comboAsistente.Text.ToString() != datosProduccion.PdAsistenteNombreCompleto))
                    {
                        MessageBox.Show("Campo de Asistente está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtAsistenteDni.Text.Length == 0 || (txtAsistenteDni.Text != datosProduccion.PdAsistenteDni))
                    {
                        MessageBox.Show("Campo de DNI De Asistente está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                if (txtCertificado.Text.Length == 0 || (txtCertificado.Text != datosProduccion.PdNumeroCertificado))
                {
                    MessageBox.Show("Campo de Número De Certificado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    if (itemCajaPortamedidor.Visibility == Visibility.Visible)
                    {
                        // Each meter-box combo must have a selection, and its Text must equal the
                        // stored value.
                        if (comboUbicacionCajaPortamedidor.SelectedIndex < 0 || (comboUbicacionCajaPortamedidor.Text != datosProduccion.PdUbicacionCajaPortamedidor))
                        {
                            MessageBox.Show("Campo de Ubicación de la caja portamedidor está vacío o es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                        if (comboEstadoCajaPortamedidor.SelectedIndex < 0 || (comboEstadoCajaPortamedidor.Text != datosProduccion.PdEstadoCajaPortamedidor))
                        {
                            MessageBox.Show("Campo de Estado de la caja portamedidor está vacío o es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                        if (comboTipoCajaPortamedidor.SelectedIndex < 0 || (comboTipoCajaPortamedidor.Text != datosProduccion.PdTipoCajaPortamedidor))
                        {
                            MessageBox.Show("Campo de Tipo de la caja portamedidor está vacío o es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                        // The meter-box seal is optional. It is compared only when non-empty, so
                        // an empty box passes even though the message mentions an empty field.
                        if (txtPrecintoCajaPortamedidor.Text.Length > 0 && (txtPrecintoCajaPortamedidor.Text != datosProduccion.PdPrecintoCajaPortamedidor))
                        {
                            MessageBox.Show("Campo de Precinto Forzado de la caja portamedidor está vacío o es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                        if (comboProteccionCajaPortamedidor.SelectedIndex < 0 || (comboProteccionCajaPortamedidor.Text != datosProduccion.PdProteccionCajaPortamedidor))
                        {
                            MessageBox.Show("Campo de Protección de la caja portamedidor está vacío o es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                    }
                }
                // The brand combo's Text is compared with the stored brand abbreviation, not a
                // full name. Text and the Abreviatura field must hold the same form.
                if (comboMarcaRetirado.SelectedIndex < 0 || (comboMarcaRetirado.Text != datosProduccion.PdMarcaRetiradoAbreviatura))
                {
                    MessageBox.Show("Campo de Marca del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                // Model, voltage, base current and maximum current are required only for clients
                // with extra fields. Each is checked for a selection or text first, then for
                // equality.
                if (campoRequeridoPorCliente)
                {
                    if (comboModeloRetirado.SelectedIndex < 0 || (comboModeloRetirado.Text != datosProduccion.PdModeloRetirado))
                    {
                        MessageBox.Show("Campo de Modelo del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtTensionRetirado.Text.Length == 0 || (txtTensionRetirado.Text != datosProduccion.PdTensionRetirado))
                    {
                        MessageBox.Show("Campo de Tensión del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (comboCorrienteMinRetirado.SelectedIndex < 0 || (comboCorrienteMinRetirado.Text != datosProduccion.PdCorrienteMinRetirado))
                    {
                        MessageBox.Show("Campo de Alcance De Corriente Base (Ib) del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (comboCorrienteMaxRetirado.SelectedIndex < 0 || (comboCorrienteMaxRetirado.Text != datosProduccion.PdCorrienteMaxRetirado))
                    {
                        MessageBox.Show("Campo de Alcance De Corriente Máxima (IMáx) del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                // The retired reading and serie are required for every client. The combos also
                // need SelectedIndex >= 0 before their Text is compared.
                if (txtLecturaRetirado.Text.Length == 0 || (txtLecturaRetirado.Text != datosProduccion.PdLecturaRetirado))
                {
                    MessageBox.Show("Campo de Lectura del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    if (comboHilosRetirado.SelectedIndex < 0 || (comboHilosRetirado.Text != datosProduccion.PdHilosRetirado))
                    {
                        MessageBox.Show("Campo de Número de hilos del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtAnioFabricacionRetirado.Text.Length == 0 || (txtAnioFabricacionRetirado.Text != datosProduccion.PdAnioFabricacionRetirado))
                    {
                        MessageBox.Show("Campo de Año de fabricación del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                if (comboFaseRetirado.SelectedIndex < 0 || (comboFaseRetirado.Text != datosProduccion.PdFaseRetirado))
                {
                    MessageBox.Show("Campo de Fase del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    if (comboClaseRetirado.SelectedIndex < 0 || (comboClaseRetirado.Text != datosProduccion.PdClaseRetirado))
                    {
                        MessageBox.Show("Campo de Clase de precisión del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                if (txtSerieRetirado.Text.Length == 0 || (txtSerieRetirado.Text != datosProduccion.PdSerieRetirado))
                {
                    MessageBox.Show("Campo de Serie del medidor retirado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    // The retired seal type and color have no length test. An empty box passes
                    // only when the stored value is also empty, and a non-empty box must match
                    // exactly.
                    if (txtPrecintoTipoRetirado.Text != datosProduccion.PdPrecintoTipoRetirado)
                    {
                        MessageBox.Show("Campo de Precinto tipo del medidor retirado es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtPrecintoColorRetirado.Text != datosProduccion.PdPrecintoColorRetirado)
                    {
                        MessageBox.Show("Campo de Precinto color del medidor retirado es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    // Numbered retired seals are checked only for clients other than 2 and 4, and
                    // only when type and color are both filled. Each seal is optional. For
                    // example, seal #1 empty passes, while "123" against a stored "124" fails.
                    if( IdCliente != 2 && IdCliente != 4 && 
                        txtPrecintoTipoRetirado.Text.Length > 0 && txtPrecintoColorRetirado.Text.Length > 0 )
                    {
                        if(txtPrecintoRetirado1.Text.Length > 0 && txtPrecintoRetirado1.Text != datosProduccion.PdPrecintoRetirado1)
                        {
                            MessageBox.Show("Campo de Precinto #1 del medidor retirado es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                        if (txtPrecintoRetirado2.Text.Length > 0 && txtPrecintoRetirado2.Text != datosProduccion.PdPrecintoRetirado2)
                        {
                            MessageBox.Show("Campo de Precinto #2 del medidor retirado es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                        if (txtPrecintoRetirado3.Text.Length > 0 && txtPrecintoRetirado3.Text != datosProduccion.PdPrecintoRetirado3)
                        {
                            MessageBox.Show("Campo de Precinto #3 del medidor retirado es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                    }
                }
                // Installed-meter brand uses the same abbreviation comparison as the retired
                // brand, and it is required for every client.
                if (comboMarcaInstalado.SelectedIndex < 0 || (comboMarcaInstalado.Text != datosProduccion.PdMarcaInstaladoAbreviatura))
                {
                    MessageBox.Show("Campo de Marca del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    if (comboModeloInstalado.SelectedIndex < 0 || (comboModeloInstalado.Text != datosProduccion.PdModeloInstalado))
                    {
                        MessageBox.Show("Campo de Modelo del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtTensionInstalado.Text.Length == 0 || (txtTensionInstalado.Text != datosProduccion.PdTensionInstalado))
                    {
                        MessageBox.Show("Campo de Tensión del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (comboCorrienteMinInstalado.SelectedIndex < 0 || (comboCorrienteMinInstalado.Text != datosProduccion.PdCorrienteMinInstalado))
                    {
                        MessageBox.Show("Campo de Alcance De Corriente Base (Ib) del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (comboCorrienteMaxInstalado.SelectedIndex < 0 || (comboCorrienteMaxInstalado.Text != datosProduccion.PdCorrienteMaxInstalado))
                    {
                        MessageBox.Show("Campo de Alcance De Corriente Máxima (IMáx) del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                
                if (campoRequeridoPorCliente)
                {
                    // Only visibility and equality are tested here. A visible empty reading passes
                    // when the stored reading is also empty.
                    if (txtLecturaInstalado.Visibility == Visibility.Visible && (txtLecturaInstalado.Text != datosProduccion.PdLecturaInstalado))
                    {
                        MessageBox.Show("Campo de Lectura del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (comboHilosInstalado.SelectedIndex < 0 || (comboHilosInstalado.Text != datosProduccion.PdHilosInstalado))
                    {
                        MessageBox.Show("Campo de Número de hilos del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtAnioFabricacionInstalado.Text.Length == 0 || (txtAnioFabricacionInstalado.Text != datosProduccion.PdAnioFabricacionInstalado))
                    {
                        MessageBox.Show("Campo de Año de fabricación del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                if (comboFaseInstalado.SelectedIndex < 0 || (comboFaseInstalado.Text != datosProduccion.PdFaseInstalado))
                {
                    MessageBox.Show("Campo de Fase del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    if (comboClaseInstalado.SelectedIndex < 0 || (comboClaseInstalado.Text != datosProduccion.PdClaseInstalado))
                    {
                        MessageBox.Show("Campo de Clase de precisión del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                if (txtSerieInstalado.Text.Length == 0 || (txtSerieInstalado.Text != datosProduccion.PdSerieInstalado))
                {
                    MessageBox.Show("Campo de Serie del medidor instalado está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (campoRequeridoPorCliente)
                {
                    // Installed seal type and color must be non-empty and equal, unlike the
                    // retired ones, which may both be empty.
                    if (txtPrecintoTipoInstalado.Text.Length == 0 || (txtPrecintoTipoInstalado.Text != datosProduccion.PdPrecintoTipoInstalado))
                    {
                        MessageBox.Show("Campo de Precinto tipo del medidor instalado es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtPrecintoColorInstalado.Text.Length == 0 || (txtPrecintoColorInstalado.Text != datosProduccion.PdPrecintoColorInstalado))
                    {
                        MessageBox.Show("Campo de Precinto color del medidor instalado es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                // Numbered installed seals apply to clients other than 2 and 4. Seal #1 is always
                // required, and seal #3 is optional but must match when typed.
                if (IdCliente != 2 && IdCliente != 4)
                {
                    if (txtPrecintoInstalado1.Text.Length == 0 || (txtPrecintoInstalado1.Text != datosProduccion.PdPrecintoInstalado1))
                    {
                        MessageBox.Show("Campo de Precinto #1 del medidor instalado es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    // Seal #2 is required only when the installed phase Text is exactly
                    // "Trifásico". With any other phase text, an empty seal #2 passes and a typed
                    // one is not compared.
                    if (comboFaseInstalado.Text == "Trifásico" && (txtPrecintoInstalado2.Text.Length == 0 || (txtPrecintoInstalado2.Text != datosProduccion.PdPrecintoInstalado2)))
                    {
                        MessageBox.Show("Campo de Precinto #2 del medidor instalado es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    if (txtPrecintoInstalado3.Text.Length > 0 && (txtPrecintoInstalado3.Text != datosProduccion.PdPrecintoInstalado3))
                    {
                        MessageBox.Show("Campo de Precinto #3 del medidor instalado es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
                    
                //Datos materiales instalados
                if (datosProduccion.PdTornilloIdMaterialInstalado == string.Empty || datosProduccion.PdTornilloCantidadInstalado == string.Empty)
                {
                    // Screw and anti-theft screw need both a material id and a quantity on every
                    // validated save. These checks read datosProduccion, not the combos.
                    MessageBox.Show("No se ha indicado el tipo ni la cantidad de tornillo autorroscante. Ingrese un valor válido", "Error");
                    return;
                }
                if (datosProduccion.PdAntirroboIdMaterialInstalado == string.Empty || datosProduccion.PdAntirroboCantidadInstalado == string.Empty)
                {
                    MessageBox.Show("No se ha indicado el tipo ni la cantidad de tornillo antirrobo. Ingrese un valor válido", "Error");
                    return;
                }
                // Mica, rail, lock, panel and conductor are checked only when their combo has a
                // selection. Then both id and quantity must be set. For example, a selected Mica
                // with an empty PdMicaCantidadInstalado stops the save.
                if (comboMaterialMica.SelectedIndex > -1 && (datosProduccion.PdMicaIdMaterialInstalado == string.Empty || datosProduccion.PdMicaCantidadInstalado == string.Empty))
                {
                    MessageBox.Show("No se ha indicado la cantidad de Mica. Ingrese un valor válido", "Error");
                    return;
                }
                if (comboMaterialRiel.SelectedIndex > -1 && (datosProduccion.PdRielIdMaterialInstalado == string.Empty || datosProduccion.PdRielCantidadInstalado == string.Empty))
                {
                    MessageBox.Show("No se ha indicado la cantidad de Riel. Ingrese un valor válido", "Error");
                    return;
                }
                // Slab, fuse, ITM and cover share one pattern: once a material id is set, the type
                // must be set. Type "1" also needs a recovered-material name.
                if (datosProduccion.PdLozaIdMaterialInstalado != string.Empty && datosProduccion.PdLozaTipoInstalado == string.Empty)
                {
                    MessageBox.Show("No se ha indicado si es Instalación o Reemplazo de Loza. Seleccione un valor válido", "Error");
                    return;
                }
                // Slab has no recovered-quantity check, unlike fuse below. Only the recovered name
                // is required with type "1".
                if (datosProduccion.PdLozaIdMaterialInstalado != string.Empty && datosProduccion.PdLozaTipoInstalado == "1" && datosProduccion.PdLozaNombreRecupero == string.Empty)
                {
                    MessageBox.Show("No se ha indicado el material recuperado en el reemplazo de Loza. Seleccione un valor válido", "Error");
                    return;
                }
                if (datosProduccion.PdFusibleIdMaterialInstalado != string.Empty && datosProduccion.PdFusibleTipoInstalado == string.Empty)
                {
                    MessageBox.Show("No se ha indicado si es Instalación o Reemplazo de Fusible. Seleccione un valor válido", "Error");
                    return;
                }
                if (datosProduccion.PdFusibleIdMaterialInstalado != string.Empty && datosProduccion.PdFusibleTipoInstalado == "1" && datosProduccion.PdFusibleNombreRecupero == string.Empty)
                {
                    MessageBox.Show("No se ha indicado el material recuperado en el reemplazo de Fusible. Seleccione un valor válido", "Error");
                    return;
                }
                // For a fuse of type "1" with a recovered name, PdFusibleCantidadRecupero must be
                // filled as well.
                if (datosProduccion.PdFusibleIdMaterialInstalado != string.Empty && datosProduccion.PdFusibleTipoInstalado == "1" && 
                    datosProduccion.PdFusibleNombreRecupero != string.Empty && datosProduccion.PdFusibleCantidadRecupero == string.Empty)
                {
                    MessageBox.Show("No se ha indicado la cantidad del material recuperado en el reemplazo de Fusible. Seleccione un valor válido", "Error");
                    return;
                }
                // Like mica and rail, lock quantity is demanded only when its combo has a
                // selection.
                if (comboMaterialCerradura.SelectedIndex > -1 && (datosProduccion.PdCerraduraIdMaterialInstalado == string.Empty || datosProduccion.PdCerraduraCantidadInstalado == string.Empty))
                {
                    MessageBox.Show("No se ha indicado la cantidad de Cerradura. Ingrese un valor válido", "Error");
                    return;
                }
                if (comboMaterialTablero.SelectedIndex > -1 && (datosProduccion.PdTableroIdMaterialInstalado == string.Empty || datosProduccion.PdTableroCantidadInstalado == string.Empty))
                {
                    MessageBox.Show("No se ha indicado la cantidad de Tablero. Ingrese un valor válido", "Error");
                    return;
                }
                if (comboMaterialConductor.SelectedIndex > -1 && (datosProduccion.PdConductorIdMaterialInstalado == string.Empty || datosProduccion.PdConductorCantidadInstalado == string.Empty))
                {
                    MessageBox.Show("No se ha indicado la cantidad de Conductor. Ingrese un valor válido", "Error");
                    return;
                }
                // ITM uses the same two-step id/type/recovered-name rule as slab and fuse, with no
                // recovered-quantity check.
                if (datosProduccion.PdITMIdMaterialInstalado != string.Empty && datosProduccion.PdITMTipoInstalado == string.Empty)
                {
                    MessageBox.Show("No se ha indicado si es Instalación o Reemplazo de ITM. Seleccione un valor válido", "Error");
                    return;
                }
                if (datosProduccion.PdITMIdMaterialInstalado != string.Empty && datosProduccion.PdITMTipoInstalado == "1" && datosProduccion.PdITMNombreRecupero == string.Empty)
                {
                    MessageBox.Show("No se ha indicado el material recuperado en el reemplazo de ITM. Seleccione un valor válido", "Error");
                    return;
                }
                // The cover (Tapa) closes the material checks with the same id/type/recovered-name
                // rule.
                if (datosProduccion.PdTapaIdMaterialInstalado != string.Empty && datosProduccion.PdTapaTipoInstalado == string.Empty)
                {
                    MessageBox.Show("No se ha indicado si es Instalación o Reemplazo de Tapa. Seleccione un valor válido", "Error");
                    return;
                }
                if (datosProduccion.PdTapaIdMaterialInstalado != string.Empty && datosProduccion.PdTapaTipoInstalado == "1" && datosProduccion.PdTapaNombreRecupero == string.Empty)
                {
                    MessageBox.Show("No se ha indicado el material recuperado en el reemplazo de Tapa. Seleccione un valor válido", "Error");
                    return;
                }

                // This is reached only after every check above has passed. Marks the production
                // record as completed before the window switches to its save state.
                datosProduccion.PdRealizado = "1";
            }
            else
            {
            }
            // The flag is cleared on both branches, so the check-skipping mode lasts for one save
            // only.
            State_temp = false;
            cambiarTamanioVentana("save");
        }

        /// <summary>
        /// Storage step, shaped as a BackgroundWorker DoWork handler. It stamps the ids on
        /// datosProduccion, then edits or adds the record and records the materials. On any
        /// exception it reports the error and closes the modal and this window.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The whole body runs through Dispatcher.Invoke, so it executes on the window's thread
            // while the worker thread waits. That lets it touch window fields and show a
            // MessageBox directly.
            this.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    // A new repository is created on each run, and nothing else in this handler
                    // holds on to it.
                    myRepository = new DigitationContrasteRepository();
                    // The supply id, import code, production id and user id are copied onto
                    // datosProduccion just before storage. This way the values saved come from the
                    // window fields at save time.
                    datosProduccion.PdSuministroId = IdRegistro;
                    datosProduccion.PdCodigoImport = CodigoImport;
                    datosProduccion.Id = IdRegistroProduccion;
                    datosProduccion.PdUsuarioRegistradorId = IdUser;
                    // Both flags are reset first, so after an exception, or an add whose id comes
                    // back as 0 or less, both stay false.
                    StateAdd = false;
                    StateEdit = false;
                    // When Validate accepts IdRegistro, the existing record is edited and
                    // materials are synced. Otherwise a new record is added. StateText is not set
                    // on the edit path, so it keeps whatever it held before.
                    if (myRepository.Validate(IdRegistro))
                    {
                        myRepository.Edit(datosProduccion);
                        // Installed materials are synced on every edit. Recovered materials are
                        // synced only for client 2.
                        SincronizarMaterialesUtilizados(MaterialesInstalados);

                        if (IdCliente == 2)
                        {
                            SincronizarMaterialesRecuperados(MaterialesRecuperados);
                        }

                        StateEdit = true;
                    }
                    else
                    {
                        // After Add, the new record's id is read back by IdRegistro through
                        // GetByAdd. Materials are registered only when that id is greater than 0.
                        myRepository.Add(datosProduccion);
                        int id = myRepository.GetByAdd(IdRegistro);
                        if (id > 0)
                        {
                            StateAdd = true;
                            StateText = "Datos de medidor retirado e instalado se guardaron con éxito. ";
                            // Materials are linked to the id returned by GetByAdd, so they are
                            // written only after the production record exists.
                            RegistrarMateriales(id);

                            if (IdCliente == 2)
                            {
                                RegistrarMaterialesRecupero(id);
                            }
                        }
                        else
                        {
                            // With an id of 0 or less, no materials are registered and StateAdd
                            // stays false. Only StateText records the failure.
                            StateText = "No se pudo obtener el DPD_Id del registro de producción. Por favor, cierre la ventana y vuelva a intentar. ";
                        }
                    }

                    
                }
                catch (Exception ex)
                {
                    
                    // StateText is added to the message so the user sees how far saving got. For
                    // example, after a successful add, the success text appears before the
                    // material error.
                    MessageBox.Show(ex.Message + " " + StateText + " - VERIFIQUE QUE SE HAYAN REGISTRADO TODOS LOS DATOS ESPECIALMENTE MATERIALES.", "Error al registrar los datos");
                    // The modal view from _MainModalView is closed first, then this window, so a
                    // failed save leaves neither one open.
                    _viewModal = _MainModalView.GetViewModal();
                    _viewModal.close(null, null);
                    this.Close();
                }
            }));
            
        }



    }
}
