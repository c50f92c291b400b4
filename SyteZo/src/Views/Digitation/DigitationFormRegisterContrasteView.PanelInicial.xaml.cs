using SyteZo.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Prepara el formulario al abrirse: datos programados del suministro, campos según el
        /// cliente y listas fijas. En edición (IdRegistroProduccion > 0) el registro guardado se
        /// repite por los manejadores de cada campo con loadInit activo, como en NoEfectivo.
        /// </summary>
        private void PanelInicial()
        {
            // alimentación por services
            var resultRepository = myRepository.GetBySuministro(IdRegistro);
            // Without a scheduled record nothing below can be filled. The cancel confirmation is
            // offered and setup stops here, whatever the answer.
            if (resultRepository == null)
            {
                btnCancelar_Click(null, null);
                return;
            }

            // registrar hora inicio digitación
            datosProduccion.PdHoraInicioDigitacion = DateTime.Now.ToString();

            //Cargos iniciales
            txtSST.Text = resultRepository.SST.Trim();
            txtManser.Text = resultRepository.Manser.Trim();
            txtSuministro.Text = resultRepository.Suministro.Trim();
            txtUsuario.Text = resultRepository.UsuarioNombre.Trim();
            txtDireccion.Text = resultRepository.UsuarioDireccion.Trim();
            txtDistrito.Text = resultRepository.UsuarioDistrito.Trim();
            // Math.Round rounds halves to even, so 2.125 shows as 2.12. ToString uses the current
            // culture's decimal separator.
            txtConsumo.Text = Math.Round(resultRepository.ConsumoPromedio, 2).ToString();
            txtLectura.Text = resultRepository.ProgramacionLectura.Trim();
            txtSemana.Text = "Importación " + resultRepository.Semana.Trim();

            //datos programados
            txtFechaProgramada.Text = resultRepository.ProgramacionFechaProgramada.Trim();
            datosProgramacion.ProgramacionFechaProgramada = resultRepository.ProgramacionFechaProgramada.Trim();
            // Rounded the same way as txtConsumo, so the stored and shown averages agree.
            datosProgramacion.ConsumoPromedio = Math.Round(resultRepository.ConsumoPromedio, 2);
            datosProgramacion.ProgramacionMarca = resultRepository.ProgramacionMarca.Trim();
            datosProgramacion.ProgramacionSerie = resultRepository.ProgramacionSerie.Trim();
            datosProgramacion.ProgramacionLectura = resultRepository.ProgramacionLectura.Trim();

            numeroSuministroSincronizado = resultRepository.Suministro.Trim();

            // oculto panel de actualizacion de registro
            panelActualizacionRegistro.Visibility = Visibility.Collapsed;

            // campos y pestañas que usa el cliente
            validarCamposRequeridos();

            // marcas de medidor (tipo de equipo 1)
            comboMarcaRetirado.ItemsSource = myRepository.GetByMarca(1);
            comboMarcaInstalado.ItemsSource = myRepository.GetByMarca(1);

            //tipoDocumentoIdentidad
            comboUsuarioPresenteTipoDni.Items.Add("DNI");
            // Items.Add fails if the combo also has an ItemsSource. On load the saved type is put
            // back by text, so a renamed entry no longer matches records already stored.
            comboUsuarioPresenteTipoDni.Items.Add("DUPL");
            comboUsuarioPresenteTipoDni.Items.Add("CE");
            comboUsuarioPresenteTipoDni.Items.Add("CIP");
            comboUsuarioPresenteTipoDni.Items.Add("OT");
            comboUsuarioPresenteTipoDni.Items.Add("RUC");
            comboUsuarioPresenteTipoDni.Items.Add("CB_");
            comboUsuarioPresenteTipoDni.Items.Add("PAS");

            // caja portamedidor: listas fijas (la exportación lee tipo "II"/"III" y protección "TÉRMICO")
            comboUbicacionCajaPortamedidor.Items.Add("EXTERIOR");
            // Saved records are put back into these combos by text, so these spellings must stay
            // as they were stored.
            comboUbicacionCajaPortamedidor.Items.Add("INTERIOR");
            comboEstadoCajaPortamedidor.Items.Add("BUENO");
            comboEstadoCajaPortamedidor.Items.Add("REGULAR");
            comboEstadoCajaPortamedidor.Items.Add("MALO");
            comboTipoCajaPortamedidor.Items.Add("I");
            comboTipoCajaPortamedidor.Items.Add("II");
            comboTipoCajaPortamedidor.Items.Add("III");
            comboProteccionCajaPortamedidor.Items.Add("TÉRMICO");
            comboProteccionCajaPortamedidor.Items.Add("FUSIBLE");
            comboProteccionCajaPortamedidor.Items.Add("NINGUNO");

            // Deja vacíos los datos del inspector; la lista se llena con la fecha de contraste.
            ComboInspector_Listar();

            // Zero or less means a new record, and only the scheduled data and lists above apply.
            if (IdRegistroProduccion > 0)
            {
                var resultRepositoryProduccion = myRepository.GetBySuministroProduccion(IdRegistroProduccion);
                // If the saved record is not found, the form opens as a new one.
                if (resultRepositoryProduccion != null)
                {
                    // Set before the first handler below runs. It is cleared only after the whole
                    // load, at the end of the method.
                    loadInit = true;
                    panelActualizacionRegistro.Visibility = Visibility.Visible;

                    //datos de registro de produccion
                    txtFechaRegistro.Text = "📆 Creado: " + resultRepositoryProduccion.PdHoraInicioDigitacion.ToString();
                    txtFechaActualizacion.Text = "🔁 Actualizado: " + resultRepositoryProduccion.PdHoraFinDigitacion.ToString();
                    txtTiempoTranscurrido.Text = "⌛ ANS: -";
                    // Only this exact text keeps "ANS: -". Any other value is shown after the
                    // label.
                    if (resultRepositoryProduccion.PdTiempoDigitacion.ToString() != "Tiempo no registrado")
                    {
                        txtTiempoTranscurrido.Text = "⌛ ANS: " + resultRepositoryProduccion.PdTiempoDigitacion.ToString();
                    }

                    //buscar datos del digitador el cual Match el Id registrador
                    var resultRepositoryDigitador = myRepository.GetByUsuarioDigitador(resultRepositoryProduccion.PdUsuarioRegistradorId);
                    txtDigitador.Text = "👷‍♂️ Digitador: " + resultRepositoryDigitador.PdUsuarioRegistradorNombre.ToString();

                    //datos de campo, en el orden de btnGuardar_Click: la fecha llena los inspectores
                    //y el inspector los asistentes y los materiales.
                    txtFechaContraste.Text = resultRepositoryProduccion.PdFechaContraste.Trim();
                    txtFechaContraste_LostFocus(null, null);
                    txtHoraInicio.Text = resultRepositoryProduccion.PdHoraInicio.Trim();
                    txtHoraInicio_LostFocus(null, null);
                    txtHoraFin.Text = resultRepositoryProduccion.PdHoraFin.Trim();
                    txtHoraFin_LostFocus(null, null);
                    // An empty or zero squad leaves no inspector selected. Any other text must be
                    // a whole number, or int.Parse throws.
                    if (!string.IsNullOrEmpty(resultRepositoryProduccion.PdCuadrilla) && int.Parse(resultRepositoryProduccion.PdCuadrilla) > 0)
                    {
                        // Chosen by value among the inspectors the date handler just loaded. An id
                        // not in that list selects nothing.
                        comboInspector.SelectedValue = int.Parse(resultRepositoryProduccion.PdCuadrilla);
                        comboInspector_LostFocus(null, null);
                    }
                    comboAsistente.Text = resultRepositoryProduccion.PdAsistenteNombre.Trim();
                    comboAsistente_LostFocus(null, null);

                    // With no certificate, the synchronized number and code are left untouched.
                    if (resultRepositoryProduccion.PdNumeroCertificado != string.Empty)
                    {
                        numeroCertificadoSincronizado = resultRepositoryProduccion.PdNumeroCertificado;
                        codigoCertificadoSincronizado = resultRepositoryProduccion.PdCodigoDoc;
                        txtCertificado.Text = resultRepositoryProduccion.PdNumeroCertificado.ToString();
                    }
                    // Antes de txtCertificado_LostFocus, para que el certificado propio no cuente como usado.
                    temp_numeroCertificado = resultRepositoryProduccion.PdNumeroCertificado.Trim();
                    txtCertificado_LostFocus(null, null);

                    //caja portamedidor
                    comboUbicacionCajaPortamedidor.Text = resultRepositoryProduccion.PdUbicacionCajaPortamedidor.Trim();
                    comboUbicacionCajaPortamedidor_LostFocus(null, null);
                    comboEstadoCajaPortamedidor.Text = resultRepositoryProduccion.PdEstadoCajaPortamedidor.Trim();
                    comboEstadoCajaPortamedidor_LostFocus(null, null);
                    comboTipoCajaPortamedidor.Text = resultRepositoryProduccion.PdTipoCajaPortamedidor.Trim();
                    comboTipoCajaPortamedidor_LostFocus(null, null);
                    txtPrecintoCajaPortamedidor.Text = resultRepositoryProduccion.PdPrecintoCajaPortamedidor.Trim();
                    txtPrecintoCajaPortamedidor_LostFocus(null, null);
                    comboProteccionCajaPortamedidor.Text = resultRepositoryProduccion.PdProteccionCajaPortamedidor.Trim();
                    comboProteccionCajaPortamedidor_LostFocus(null, null);

                    //medidor retirado; cada lista se llena con el campo anterior y la fase limpia la serie
                    comboMarcaRetirado.Text = resultRepositoryProduccion.PdMarcaRetiradoAbreviatura.Trim();
                    comboMarcaRetirado_LostFocus(null, null);
                    comboModeloRetirado.Text = resultRepositoryProduccion.PdModeloRetirado.Trim();
                    comboModeloRetirado_LostFocus(null, null);
                    txtTensionRetirado.Text = resultRepositoryProduccion.PdTensionRetirado.Trim();
                    txtTensionRetirado_LostFocus(null, null);
                    comboCorrienteMinRetirado.Text = resultRepositoryProduccion.PdCorrienteMinRetirado.Trim();
                    comboCorrienteMinRetirado_LostFocus(null, null);
                    comboCorrienteMaxRetirado.Text = resultRepositoryProduccion.PdCorrienteMaxRetirado.Trim();
                    comboCorrienteMaxRetirado_LostFocus(null, null);
                    txtLecturaRetirado.Text = resultRepositoryProduccion.PdLecturaRetirado.Trim();
                    txtLecturaRetirado_LostFocus(null, null);
                    comboHilosRetirado.Text = resultRepositoryProduccion.PdHilosRetirado.Trim();
                    comboHilosRetirado_LostFocus(null, null);
                    txtAnioFabricacionRetirado.Text = resultRepositoryProduccion.PdAnioFabricacionRetirado.Trim();
                    txtAnioFabricacionRetirado_LostFocus(null, null);
                    comboFaseRetirado.Text = resultRepositoryProduccion.PdFaseRetirado.Trim();
                    comboFaseRetirado_LostFocus(null, null);
                    comboClaseRetirado.Text = resultRepositoryProduccion.PdClaseRetirado.Trim();
                    comboClaseRetirado_LostFocus(null, null);
                    txtSerieRetirado.Text = resultRepositoryProduccion.PdSerieRetirado.Trim();
                    txtSerieRetirado_LostFocus(null, null);
                    txtPrecintoTipoRetirado.Text = resultRepositoryProduccion.PdPrecintoTipoRetirado.Trim();
                    txtPrecintoTipoRetirado_LostFocus(null, null);
                    txtPrecintoColorRetirado.Text = resultRepositoryProduccion.PdPrecintoColorRetirado.Trim();
                    txtPrecintoColorRetirado_LostFocus(null, null);
                    txtPrecintoRetirado1.Text = resultRepositoryProduccion.PdPrecintoRetirado1.Trim();
                    txtPrecintoRetirado1_LostFocus(null, null);
                    txtPrecintoRetirado2.Text = resultRepositoryProduccion.PdPrecintoRetirado2.Trim();
                    txtPrecintoRetirado2_LostFocus(null, null);
                    txtPrecintoRetirado3.Text = resultRepositoryProduccion.PdPrecintoRetirado3.Trim();
                    txtPrecintoRetirado3_LostFocus(null, null);

                    //medidor instalado
                    comboMarcaInstalado.Text = resultRepositoryProduccion.PdMarcaInstaladoAbreviatura.Trim();
                    comboMarcaInstalado_LostFocus(null, null);
                    comboModeloInstalado.Text = resultRepositoryProduccion.PdModeloInstalado.Trim();
                    comboModeloInstalado_LostFocus(null, null);
                    txtTensionInstalado.Text = resultRepositoryProduccion.PdTensionInstalado.Trim();
                    txtTensionInstalado_LostFocus(null, null);
                    comboCorrienteMinInstalado.Text = resultRepositoryProduccion.PdCorrienteMinInstalado.Trim();
                    comboCorrienteMinInstalado_LostFocus(null, null);
                    comboCorrienteMaxInstalado.Text = resultRepositoryProduccion.PdCorrienteMaxInstalado.Trim();
                    comboCorrienteMaxInstalado_LostFocus(null, null);
                    txtLecturaInstalado.Text = resultRepositoryProduccion.PdLecturaInstalado.Trim();
                    txtLecturaInstalado_LostFocus(null, null);
                    comboHilosInstalado.Text = resultRepositoryProduccion.PdHilosInstalado.Trim();
                    comboHilosInstalado_LostFocus(null, null);
                    txtAnioFabricacionInstalado.Text = resultRepositoryProduccion.PdAnioFabricacionInstalado.Trim();
                    txtAnioFabricacionInstalado_LostFocus(null, null);
                    comboFaseInstalado.Text = resultRepositoryProduccion.PdFaseInstalado.Trim();
                    comboFaseInstalado_LostFocus(null, null);
                    comboClaseInstalado.Text = resultRepositoryProduccion.PdClaseInstalado.Trim();
                    comboClaseInstalado_LostFocus(null, null);
                    txtSerieInstalado.Text = resultRepositoryProduccion.PdSerieInstalado.Trim();
                    txtSerieInstalado_LostFocus(null, null);
                    txtPrecintoTipoInstalado.Text = resultRepositoryProduccion.PdPrecintoTipoInstalado.Trim();
                    txtPrecintoTipoInstalado_LostFocus(null, null);
                    txtPrecintoColorInstalado.Text = resultRepositoryProduccion.PdPrecintoColorInstalado.Trim();
                    txtPrecintoColorInstalado_LostFocus(null, null);
                    txtPrecintoInstalado1.Text = resultRepositoryProduccion.PdPrecintoInstalado1.Trim();
                    txtPrecintoInstalado1_LostFocus(null, null);
                    txtPrecintoInstalado2.Text = resultRepositoryProduccion.PdPrecintoInstalado2.Trim();
                    txtPrecintoInstalado2_LostFocus(null, null);
                    txtPrecintoInstalado3.Text = resultRepositoryProduccion.PdPrecintoInstalado3.Trim();
                    txtPrecintoInstalado3_LostFocus(null, null);

                    // Cuenta los datos que no coinciden antes de poner la observación guardada,
                    // para que txtObservacionDatosMedidor_LostFocus no la reemplace.
                    itemMedidor_LostFocus(null, null);
                    txtObservacionDatosMedidor.Text = resultRepositoryProduccion.PdObservacionDatosMedidor.Trim();
                    txtObservacion.Text = resultRepositoryProduccion.PdObservacion.Trim();
                    txtObservacionDatosMedidor_LostFocus(null, null);
                    txtObservacion_LostFocus(null, null);

                    //usuario presente
                    txtUsuarioPresente.Text = resultRepositoryProduccion.PdUsuarioPresente.Trim();
                    txtUsuarioPresente_LostFocus(null, null);
                    comboUsuarioPresenteTipoDni.Text = resultRepositoryProduccion.PdUsuarioPresenteTipoDni.Trim();
                    comboUsuarioPresenteTipoDni_Change(null, null);
                    txtUsuarioPresenteDni.Text = resultRepositoryProduccion.PdUsuarioPresenteDni.Trim();
                    txtUsuarioPresenteDni_LostFocus(null, null);
                    txtUsuarioPresenteParentesco.Text = resultRepositoryProduccion.PdUsuarioPresenteParentesco.Trim();
                    txtUsuarioPresenteParentesco_LostFocus(null, null);

                    // Materiales guardados: cada fila vuelve al campo cuyo manejador la agregó, y ese
                    // manejador la pone en MaterialesInstalados/MaterialesRecuperados, que
                    // SincronizarMateriales* comparan con la base al guardar. Una fila que ningún
                    // campo toma entra tal como se registró, para que no se borre sin verse.
                    int numeroMaterial = 0;
                    foreach (DigitationContrasteModel material in myRepository.GetByProduccionMateriales(IdRegistroProduccion))
                    {
                        // Each loaded row is tied to this record before it can enter the lists
                        // below.
                        material.IdProduccion = IdRegistroProduccion;
                        cargarMaterialInstalado(material, ref numeroMaterial);
                        // Compared by MaterialId, so a row whose MaterialId is already listed is
                        // not added again here.
                        if (!MaterialesInstalados.Any(m => m.MaterialId == material.MaterialId))
                        {
                            MaterialesInstalados.Add(material);
                        }
                    }
                    // Recovered rows load after all installed ones, because each recupero index
                    // picks an option that the installed material's type filled.
                    foreach (DigitationContrasteModel material in myRepository.GetByProduccionMaterialesRecupero(IdRegistroProduccion))
                    {
                        material.IdProduccion = IdRegistroProduccion;
                        cargarMaterialRecuperado(material);
                        // Matched by SubcategoriaId, so this step adds at most one recovered entry
                        // per subcategory.
                        if (!MaterialesRecuperados.Any(m => m.SubcategoriaId == material.SubcategoriaId))
                        {
                            MaterialesRecuperados.Add(material);
                        }
                    }
                }
            }
            // Tras la carga, los cambios del digitador vuelven a limpiar campos y mostrar errores.
            loadInit = false;
            // The input panel is shown only now, after every field has been filled.
            cambiarTamanioVentana("read");
        }

        /// <summary>
        /// Pone una fila guardada de materiales instalados en su campo y corre el manejador de ese
        /// campo, como si el digitador la eligiera. Con el formulario completo va al siguiente de
        /// comboMaterial01…12 con su cantidad; con el cliente 2, al campo LDS de su subcategoría
        /// (las de listarMateriales) y a su tipo. Un material que no está en la lista del campo no
        /// se elige.
        /// </summary>
        private void cargarMaterialInstalado(DigitationContrasteModel material, ref int numeroMaterial)
        {
            if (campoRequeridoPorCliente)
            {
                // The four arrays are parallel: index 0 is field 01 and index 11 is field 12. A
                // new field must be added to all four at the same position.
                ComboBox[] combos = { comboMaterial01, comboMaterial02, comboMaterial03, comboMaterial04, comboMaterial05, comboMaterial06, comboMaterial07, comboMaterial08, comboMaterial09, comboMaterial10, comboMaterial11, comboMaterial12 };
                TextBox[] cantidades = { txtMaterial01Cantidad, txtMaterial02Cantidad, txtMaterial03Cantidad, txtMaterial04Cantidad, txtMaterial05Cantidad, txtMaterial06Cantidad, txtMaterial07Cantidad, txtMaterial08Cantidad, txtMaterial09Cantidad, txtMaterial10Cantidad, txtMaterial11Cantidad, txtMaterial12Cantidad };
                RoutedEventHandler[] combosLostFocus = { comboMaterial01_LostFocus, comboMaterial02_LostFocus, comboMaterial03_LostFocus, comboMaterial04_LostFocus, comboMaterial05_LostFocus, comboMaterial06_LostFocus, comboMaterial07_LostFocus, comboMaterial08_LostFocus, comboMaterial09_LostFocus, comboMaterial10_LostFocus, comboMaterial11_LostFocus, comboMaterial12_LostFocus };
                RoutedEventHandler[] cantidadesLostFocus = { txtMaterial01Cantidad_LostFocus, txtMaterial02Cantidad_LostFocus, txtMaterial03Cantidad_LostFocus, txtMaterial04Cantidad_LostFocus, txtMaterial05Cantidad_LostFocus, txtMaterial06Cantidad_LostFocus, txtMaterial07Cantidad_LostFocus, txtMaterial08Cantidad_LostFocus, txtMaterial09Cantidad_LostFocus, txtMaterial10Cantidad_LostFocus, txtMaterial11Cantidad_LostFocus, txtMaterial12Cantidad_LostFocus };
                // A 13th placed row (numeroMaterial 12) finds no field here. PanelInicial then
                // adds it as stored if its MaterialId is not yet listed.
                if (numeroMaterial >= combos.Length) return;
                combos[numeroMaterial].SelectedValue = material.MaterialId;
                // A MaterialId missing from the combo's list selects nothing. Returning before the
                // increment lets the next row use the same field.
                if (combos[numeroMaterial].SelectedIndex < 0) return;
                combosLostFocus[numeroMaterial](null, null);
                cantidades[numeroMaterial].Text = material.MaterialCantidad.ToString();
                cantidadesLostFocus[numeroMaterial](null, null);
                numeroMaterial++;
                return;
            }
            // Subcategories not listed here go into no field. Tornillo (12) and antirrobo (17)
            // select nothing; only their handler runs.
            switch (material.SubcategoriaId)
            {
                case 12:
                    comboMaterialTornillo_SelectionChanged(null, null);
                    break;
                case 17:
                    comboMaterialAntirrobo_SelectionChanged(null, null);
                    break;
                case 6:
                    comboMaterialMica.SelectedValue = material.MaterialId;
                    comboMaterialMica_LostFocus(null, null);
                    break;
                case 14:
                    comboMaterialRiel.SelectedValue = material.MaterialId;
                    comboMaterialRiel_LostFocus(null, null);
                    break;
                case 3:
                    comboMaterialLoza.SelectedValue = material.MaterialId;
                    comboMaterialLoza_LostFocus(null, null);
                    // MaterialTipo holds the item's position in the type combo, not its text (the
                    // same holds for fusible, ITM and tapa below). A non-numeric value throws, and
                    // reordering the items changes what old records load.
                    comboMaterialLozaTipo.SelectedIndex = int.Parse(material.MaterialTipo);
                    comboMaterialLozaTipo_LostFocus(null, null);
                    break;
                case 5:
                    comboMaterialFusible.SelectedValue = material.MaterialId;
                    comboMaterialFusible_LostFocus(null, null);
                    comboMaterialFusibleTipo.SelectedIndex = int.Parse(material.MaterialTipo);
                    comboMaterialFusibleTipo_LostFocus(null, null);
                    break;
                case 11:
                    comboMaterialCerradura.SelectedValue = material.MaterialId;
                    comboMaterialCerradura_LostFocus(null, null);
                    break;
                case 10:
                    comboMaterialTablero.SelectedValue = material.MaterialId;
                    comboMaterialTablero_LostFocus(null, null);
                    break;
                case 7:
                    comboMaterialConductor.SelectedValue = material.MaterialId;
                    comboMaterialConductor_LostFocus(null, null);
                    break;
                case 4:
                    comboMaterialITM.SelectedValue = material.MaterialId;
                    comboMaterialITM_LostFocus(null, null);
                    comboMaterialITMTipo.SelectedIndex = int.Parse(material.MaterialTipo);
                    comboMaterialITMTipo_LostFocus(null, null);
                    break;
                case 9:
                    comboMaterialTapa.SelectedValue = material.MaterialId;
                    comboMaterialTapa_LostFocus(null, null);
                    comboMaterialTapaTipo.SelectedIndex = int.Parse(material.MaterialTipo);
                    comboMaterialTapaTipo_LostFocus(null, null);
                    break;
            }
        }

        /// <summary>
        /// Pone una fila guardada de materiales recuperados (solo el cliente 2 los usa) en el
        /// recupero de su subcategoría: el índice elige la opción que llenó el tipo "Reemplazo"
        /// del material instalado, así que va después de cargarMaterialInstalado.
        /// </summary>
        private void cargarMaterialRecuperado(DigitationContrasteModel material)
        {
            // The full form has no recupero fields, so its rows enter MaterialesRecuperados only
            // as stored.
            if (campoRequeridoPorCliente) return;
            switch (material.SubcategoriaId)
            {
                case 3:
                    // MaterialIndex is a position in the recupero combo. It is parsed like
                    // MaterialTipo, so a non-numeric value throws.
                    comboMaterialLozaRecupero.SelectedIndex = int.Parse(material.MaterialIndex);
                    comboMaterialLozaRecupero_LostFocus(null, null);
                    break;
                case 5:
                    comboMaterialFusibleRecupero.SelectedIndex = int.Parse(material.MaterialIndex);
                    comboMaterialFusibleRecupero_LostFocus(null, null);
                    // Only the fusible recupero keeps a quantity.
                    txtMaterialFusibleCantidadRecupero.Text = material.MaterialCantidad.ToString();
                    txtMaterialFusibleCantidadRecupero_LostFocus(null, null);
                    break;
                case 4:
                    comboMaterialITMRecupero.SelectedIndex = int.Parse(material.MaterialIndex);
                    comboMaterialITMRecupero_LostFocus(null, null);
                    break;
                case 9:
                    comboMaterialTapaRecupero.SelectedIndex = int.Parse(material.MaterialIndex);
                    comboMaterialTapaRecupero_LostFocus(null, null);
                    break;
            }
        }

        /// <summary>
        /// Estado del formulario. "save": muestra el panel de guardado e inicia el worker (solo
        /// lo llama btnGuardar_Click tras validar). "read": formulario listo para digitar, tras
        /// cargar un registro.
        /// </summary>
        private void cambiarTamanioVentana(string estado)
        {
            // Only "save" and "read" do anything. Any other text leaves the panels as they are.
            if (estado == "save")
            {
                // Ocultar Guardar evita un segundo RunWorkerAsync mientras el worker está ocupado.
                panelInput.Visibility = Visibility.Collapsed;
                panelLoadingSave.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                worker.RunWorkerAsync();
            }
            if (estado == "read")
            {
                // This also hides the initial loading panel, which "save" never touches.
                panelLoadingInit.Visibility = Visibility.Collapsed;
                panelLoadingSave.Visibility = Visibility.Collapsed;
                panelInput.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Visible;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F7, F6 y F8 son las teclas que nombran los botones Guardar, Cancelar y Lista de medidores.
            if (e.Key == Key.F7)
            {
                // These keys are not marked handled, so they still reach the focused control.
                btnGuardar_Click(null, null);
            }
            if (e.Key == Key.F6)
            {
                btnCancelar_Click(null, null);
            }
            if (e.Key == Key.F8)
            {
                btnListMedidor_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Se cierra primero el modal compartido, para que la vista principal no quede cubierta.
            MessageBoxResult result = MessageBox.Show("¿Desea cancelar y cerrar la ventana sin guardar datos?", "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Answering No keeps the window open and everything typed in it.
            if (result == MessageBoxResult.Yes)
            {
                _viewModal = _MainModalView.GetViewModal();
                _viewModal.close(null, null);
                this.Close();
            }
        }
    }
}
