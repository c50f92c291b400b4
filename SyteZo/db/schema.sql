-- Esquema de la base de datos de SelviViaApp (SyteZo), MySQL 8 / MariaDB 10.11.
-- Tablas y columnas que usan las sentencias SQL de SyteZo/src; los tipos siguen a los
-- lectores del código: (int)reader["x"] pide INT, (double) pide DOUBLE, las fechas DATETIME/DATE.
-- Al final, los datos iniciales mínimos: administrador, permisos y catálogos leídos por id fijo.

SET NAMES utf8mb4;

-- Administración --------------------------------------------------------------------------

CREATE TABLE S_Permiso (
    SPER_Id INT NOT NULL AUTO_INCREMENT,
    SPER_Nombre VARCHAR(100),
    SPER_Fecha DATETIME,
    PRIMARY KEY (SPER_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE S_Modulo (
    SMOD_Id INT NOT NULL,
    SMOD_Nombre VARCHAR(100),
    SMOD_NombreComercial VARCHAR(100),
    PRIMARY KEY (SMOD_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE S_DetallePermiso (
    SDP_Id INT NOT NULL AUTO_INCREMENT,
    SPER_Id INT,
    SMOD_Id INT,
    SDP_Registrar INT,
    SDP_Leer INT,
    SDP_Editar INT,
    SDP_Eliminar INT,
    SDP_Fecha DATETIME,
    SDP_FechaActualizacion DATETIME,
    PRIMARY KEY (SDP_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE U_Usuarios (
    U_Id INT NOT NULL AUTO_INCREMENT,
    U_Nombre VARCHAR(100),
    U_NombreSegundo VARCHAR(100),
    U_ApellidoPaterno VARCHAR(100),
    U_ApellidoMaterno VARCHAR(100),
    U_Dni VARCHAR(20),
    U_Contrasenia VARCHAR(255),
    U_Estado INT,
    SPER_Id INT,
    U_Fecha DATETIME,
    U_FechaActualizacion DATETIME,
    PRIMARY KEY (U_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE S_TipoDocumentoIdentidad (
    STD_Id INT NOT NULL AUTO_INCREMENT,
    STD_Nombre VARCHAR(50),
    STD_Fecha DATETIME,
    STD_FechaActualizacion DATETIME,
    PRIMARY KEY (STD_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE S_UnidadMedida (
    SUM_Id INT NOT NULL AUTO_INCREMENT,
    SUM_UnidadMedida VARCHAR(50),
    SUM_Fecha DATETIME,
    SUM_FechaActualizacion DATETIME,
    PRIMARY KEY (SUM_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ADM_Anio (
    AANO_Id INT NOT NULL,
    AANO_Nombre VARCHAR(10),
    PRIMARY KEY (AANO_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ADM_Cliente (
    ACLI_Id INT NOT NULL AUTO_INCREMENT,
    ACLI_Nombre VARCHAR(150),
    ACLI_Ruc VARCHAR(20),
    ACLI_Sede VARCHAR(150),
    ACLI_Fecha DATETIME,
    ACLI_FechaActualizacion DATETIME,
    PRIMARY KEY (ACLI_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Entorno: cliente + año. El insert no da ANOR_Id y DigitationSyncDocRepository lo lee con (int).
CREATE TABLE ADM_ClienteNormaAnio (
    ACNA_Id INT NOT NULL AUTO_INCREMENT,
    AANO_Id INT,
    ACLI_Id INT,
    ANOR_Id INT NOT NULL DEFAULT 0,
    ACNA_Fecha DATETIME,
    PRIMARY KEY (ACNA_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AEP_Id es el código de entorno que el usuario escribe en la ventana principal.
CREATE TABLE ADM_EntornoPermiso (
    AEP_Id INT NOT NULL AUTO_INCREMENT,
    U_Id INT,
    ACNA_Id INT,
    AEP_Fecha DATETIME,
    PRIMARY KEY (AEP_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ADM_Campos (
    ACM_Id INT NOT NULL,
    ACM_Campo VARCHAR(100),
    PRIMARY KEY (ACM_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ADM_HabilitarCampos (
    AHC_Id INT NOT NULL AUTO_INCREMENT,
    ACNA_Id INT,
    ACM_Id INT,
    AHC_Efectivo INT,
    AHC_NoEfectivo INT,
    AHC_Fecha DATETIME,
    AHC_FechaActualizacion DATETIME,
    PRIMARY KEY (AHC_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ADM_TiposExportacion (
    ATE_Id INT NOT NULL,
    ATE_Nombre VARCHAR(100),
    ATE_Formato INT,
    PRIMARY KEY (ATE_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ADM_HabilitarExportacion (
    AEX_Id INT NOT NULL AUTO_INCREMENT,
    ACNA_Id INT,
    ATE_IdSemanal INT,
    ATE_IdImpedimentos INT,
    ATE_IdFueraDeClase INT,
    AEX_Fecha DATETIME,
    AEX_FechaActualizacion DATETIME,
    PRIMARY KEY (AEX_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ADM_TipoProgramacion (
    ATP_Id INT NOT NULL,
    ATP_Nombre VARCHAR(100),
    PRIMARY KEY (ATP_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Personal ---------------------------------------------------------------------------------

CREATE TABLE RRHH_Cargo (
    RRHHC_Id INT NOT NULL AUTO_INCREMENT,
    RRHHC_Cargo VARCHAR(100),
    RRHHC_Color VARCHAR(20),
    RRHHC_Fecha DATETIME,
    RRHHC_FechaActualizacion DATETIME,
    PRIMARY KEY (RRHHC_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE RRHH_Personal (
    RRHH_Id INT NOT NULL AUTO_INCREMENT,
    RRHH_Nombre VARCHAR(100),
    RRHH_SegundoNombre VARCHAR(100),
    RRHH_ApellidoPaterno VARCHAR(100),
    RRHH_ApellidoMaterno VARCHAR(100),
    STD_Id INT,
    RRHH_Dni VARCHAR(20),
    RRHHC_Id INT,
    RRHH_Sexo INT,
    RRHH_Estado INT,
    ACLI_Id INT,
    RRHH_Fecha DATETIME,
    RRHH_FechaActualizacion DATETIME,
    PRIMARY KEY (RRHH_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Operaciones: equipos, marcas, modelos y características -----------------------------------

CREATE TABLE A_EquipoTipo (
    AEQT_Id INT NOT NULL,
    AEQT_Tipo VARCHAR(100),
    AEQT_Fecha DATETIME,
    AEQT_FechaActualizacion DATETIME,
    PRIMARY KEY (AEQT_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE C_Marca (
    CM_Id INT NOT NULL AUTO_INCREMENT,
    CM_Marca VARCHAR(100),
    CM_Abreviatura VARCHAR(20),
    AEQT_Id INT,
    CM_Fecha DATETIME,
    CM_FechaActualizacion DATETIME,
    PRIMARY KEY (CM_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE C_Modelo (
    CMO_Id INT NOT NULL AUTO_INCREMENT,
    CMO_Modelo VARCHAR(100),
    CM_Id INT,
    CMO_Fecha DATETIME,
    CMO_FechaActualizacion DATETIME,
    PRIMARY KEY (CMO_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE C_Tipo (
    CT_Id INT NOT NULL AUTO_INCREMENT,
    CT_Tipo VARCHAR(100),
    CT_Fecha DATETIME,
    CT_FechaActualizacion DATETIME,
    PRIMARY KEY (CT_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE C_ClasePrecision (
    CCP_Id INT NOT NULL AUTO_INCREMENT,
    CCP_ClasePrecision VARCHAR(50),
    CCP_Fecha DATETIME,
    CCP_FechaActualizacion DATETIME,
    PRIMARY KEY (CCP_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE C_Fase (
    CFS_Id INT NOT NULL AUTO_INCREMENT,
    CFS_Fase VARCHAR(50),
    CFS_Fecha DATETIME,
    CFS_FechaActualizacion DATETIME,
    PRIMARY KEY (CFS_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE C_Hilos (
    CH_Id INT NOT NULL AUTO_INCREMENT,
    CH_Hilos VARCHAR(50),
    CH_Fecha DATETIME,
    CH_FechaActualizacion DATETIME,
    PRIMARY KEY (CH_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE C_ModeloDetalle (
    CMOD_Id INT NOT NULL AUTO_INCREMENT,
    CMO_Id INT,
    CT_Id INT,
    CCP_Id INT,
    CFS_Id INT,
    CH_Id INT,
    SUM_Id INT,
    CMOD_CorrienteMin VARCHAR(20),
    CMOD_CorrienteMax VARCHAR(20),
    CMOD_Constante VARCHAR(50),
    CMOD_Fecha DATETIME,
    CMOD_FechaActualizacion DATETIME,
    PRIMARY KEY (CMOD_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE A_Equipo (
    AEQ_Id INT NOT NULL AUTO_INCREMENT,
    CMOD_Id INT,
    PRIMARY KEY (AEQ_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Almacén ----------------------------------------------------------------------------------

CREATE TABLE AL_ProyectoDetalle (
    ALPD_Id INT NOT NULL,
    ALPD_Nombre VARCHAR(100),
    PRIMARY KEY (ALPD_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_Proyecto (
    ALP_Id INT NOT NULL AUTO_INCREMENT,
    ACLI_Id INT,
    ALPD_Id INT,
    PRIMARY KEY (ALP_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_Categoria (
    ALC_Id INT NOT NULL AUTO_INCREMENT,
    ALC_Nombre VARCHAR(100),
    PRIMARY KEY (ALC_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_SubCategoria (
    ALS_Id INT NOT NULL AUTO_INCREMENT,
    ALC_Id INT,
    ALS_Nombre VARCHAR(100),
    PRIMARY KEY (ALS_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_VidaUtil (
    ALAV_Id INT NOT NULL,
    ALAV_Nombre VARCHAR(50),
    PRIMARY KEY (ALAV_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_Material (
    ALM_Id INT NOT NULL AUTO_INCREMENT,
    ALM_Nombre VARCHAR(150),
    ALC_Id INT,
    ALS_Id INT,
    ALM_Fecha DATETIME,
    PRIMARY KEY (ALM_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_AlmacenCliente (
    ALA_Id INT NOT NULL AUTO_INCREMENT,
    ALP_Id INT,
    ALM_Id INT,
    ACLI_Id INT,
    ALA_Codigo VARCHAR(50),
    ALA_Fecha DATETIME,
    PRIMARY KEY (ALA_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Los almacenes se insertan por proyecto; el cliente (que filtran Dashboard y Digitación) es el del proyecto.
CREATE TRIGGER AL_AlmacenCliente_Cliente BEFORE INSERT ON AL_AlmacenCliente FOR EACH ROW
    SET NEW.ACLI_Id = IFNULL(NEW.ACLI_Id, (SELECT p.ACLI_Id FROM AL_Proyecto p WHERE p.ALP_Id = NEW.ALP_Id));

CREATE TABLE AL_Ingreso (
    ALI_Id INT NOT NULL AUTO_INCREMENT,
    ALA_Id INT,
    U_Id INT,
    ALI_Transaccion INT,
    ALI_Cantidad DOUBLE,
    ALI_Observacion VARCHAR(500),
    ALI_FechaCompra DATE,
    ALI_Compra VARCHAR(100),
    ALI_Fecha DATETIME,
    PRIMARY KEY (ALI_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_Salida (
    ALSA_Id INT NOT NULL AUTO_INCREMENT,
    ALA_Id INT,
    U_Id INT,
    ALSA_Transaccion INT,
    ALSA_Cantidad DOUBLE,
    ALSA_VidaParametro DOUBLE,
    ALAV_Id INT,
    ALSA_Observacion VARCHAR(500),
    ALSA_Fecha DATETIME,
    PRIMARY KEY (ALSA_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE AL_MaterialSerieImport (
    ALMI_Id INT NOT NULL AUTO_INCREMENT,
    ALA_Id INT,
    ALMI_Nombre VARCHAR(150),
    ALMI_Codigo VARCHAR(50),
    ALMI_Fecha DATETIME,
    ALMI_FechaActualizacion DATETIME,
    PRIMARY KEY (ALMI_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ALMS_Estado: 0 en existencia, 1 entregada; el insert de importación no lo da.
CREATE TABLE AL_MaterialSerie (
    ALMS_Id INT NOT NULL AUTO_INCREMENT,
    ALMI_Id INT,
    ALMS_Serie VARCHAR(100),
    ALMS_Marca VARCHAR(100),
    ALMS_Estado INT DEFAULT 0,
    ALSA_Id INT,
    ALMS_Fecha DATETIME,
    ALMS_FechaActualizacion DATETIME,
    PRIMARY KEY (ALMS_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Asignaciones -----------------------------------------------------------------------------

CREATE TABLE O_AsignacionCuadrilla (
    OAC_Id INT NOT NULL AUTO_INCREMENT,
    ACLI_Id INT,
    ACNA_Id INT,
    RRHH_Id INT,
    RRHH_IdInspector INT,
    OAC_FechaAsignada DATE,
    OAC_Fecha DATETIME,
    PRIMARY KEY (OAC_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE O_AsignacionAsistente (
    OAA_Id INT NOT NULL AUTO_INCREMENT,
    OAC_Id INT,
    RRHH_Id INT,
    OAA_FechaAsignada DATE,
    OAA_Fecha DATETIME,
    PRIMARY KEY (OAA_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE O_AsignacionMateriales (
    OAM_Id INT NOT NULL AUTO_INCREMENT,
    OAC_Id INT,
    ALSA_Id INT,
    OAM_Fecha DATETIME,
    PRIMARY KEY (OAM_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Digitación -------------------------------------------------------------------------------

CREATE TABLE D_Semana (
    DSE_Id INT NOT NULL AUTO_INCREMENT,
    DSE_Nombre VARCHAR(50),
    ACNA_Id INT,
    DSE_Fecha DATETIME,
    DSE_FechaActualizacion DATETIME,
    PRIMARY KEY (DSE_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- El insert de importación no da ATP_Id; los totales de exportación lo unen con ADM_TipoProgramacion.
CREATE TABLE D_SemanaDetalle (
    DSD_Id INT NOT NULL AUTO_INCREMENT,
    DSE_Id INT,
    DSD_Codigo VARCHAR(50),
    DSD_Adicional VARCHAR(10),
    ATP_Id INT DEFAULT 1,
    DSD_Fecha DATETIME,
    DSD_FechaActualizacion DATETIME,
    PRIMARY KEY (DSD_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE D_Programacion (
    DPR_Id INT NOT NULL AUTO_INCREMENT,
    DSD_Id INT,
    DSD_Codigo VARCHAR(50),
    DPR_SST VARCHAR(50),
    DPR_Suministro VARCHAR(50),
    DPR_Manser VARCHAR(50),
    DPR_Nombre VARCHAR(200),
    DPR_Direccion VARCHAR(300),
    DPR_Distrito VARCHAR(100),
    DPR_SE VARCHAR(50),
    DPR_Coordenadas VARCHAR(100),
    DPR_Consumo DOUBLE,
    DPR_Lectura DOUBLE,
    DPR_RutaLectura VARCHAR(100),
    DPR_Marca VARCHAR(100),
    DPR_Serie VARCHAR(100),
    DPR_Fase VARCHAR(10),
    DPR_FechaProgramada DATE,
    DPR_Observacion VARCHAR(500),
    DPR_Tecnico VARCHAR(20),
    DPR_Fecha DATETIME,
    DPR_FechaActualizacion DATETIME,
    PRIMARY KEY (DPR_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- RRHH_Id: lo filtra DigitationCertificadoRepository.GetByAll por inspector (c.RRHH_Id).
CREATE TABLE D_NumeroCertificado (
    DNC_Id INT NOT NULL AUTO_INCREMENT,
    DNC_Numero VARCHAR(50),
    AANO_Id INT,
    ACLI_Id INT,
    RRHH_Id INT,
    DNC_Fecha DATETIME,
    PRIMARY KEY (DNC_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- DPD_SincronizarDoc: 0 sin documento, 1 sincronizado; el insert no lo da.
CREATE TABLE D_Produccion (
    DPD_Id INT NOT NULL AUTO_INCREMENT,
    DPR_Id INT,
    DSD_Codigo VARCHAR(50),
    OAC_Id INT,
    U_Id INT,
    DNC_Id INT,
    DPD_FechaContraste DATE,
    DPD_HoraInicio VARCHAR(10),
    DPD_HoraFin VARCHAR(10),
    DPD_InspectorNombreCompleto VARCHAR(200),
    DPD_InspectorNombre VARCHAR(100),
    DPD_InspectorApellidos VARCHAR(100),
    DPD_InspectorDni VARCHAR(20),
    DPD_AsistenteNombreCompleto VARCHAR(200),
    DPD_AsistenteNombre VARCHAR(100),
    DPD_AsistenteApellidos VARCHAR(100),
    DPD_AsistenteDni VARCHAR(20),
    DPD_NumeroCertificado VARCHAR(50),
    DPD_UbicacionCajaPortamedidor VARCHAR(100),
    DPD_EstadoCajaPortamedidor VARCHAR(100),
    DPD_TipoCajaPortamedidor VARCHAR(100),
    DPD_PrecintoCajaPortamedidor VARCHAR(100),
    DPD_ProteccionCajaPortamedidor VARCHAR(100),
    DPD_MarcaInstalado VARCHAR(100),
    DPD_MarcaInstaladoAbreviatura VARCHAR(20),
    DPD_ModeloInstalado VARCHAR(100),
    DPD_TensionInstalado VARCHAR(50),
    DPD_ClaseInstalado VARCHAR(50),
    DPD_HilosInstalado VARCHAR(50),
    DPD_CorrienteMinInstalado VARCHAR(20),
    DPD_CorrienteMaxInstalado VARCHAR(20),
    DPD_FaseInstalado VARCHAR(50),
    DPD_SerieInstalado VARCHAR(100),
    ALM_IdInstalado INT,
    DPD_AnioFabricacionInstalado VARCHAR(10),
    DPD_LecturaInstalado VARCHAR(50),
    DPD_PrecintoTipoInstalado VARCHAR(50),
    DPD_PrecintoColorInstalado VARCHAR(50),
    DPD_PrecintoInstalado1 VARCHAR(100),
    DPD_PrecintoInstalado2 VARCHAR(100),
    DPD_PrecintoInstalado3 VARCHAR(100),
    DPD_PrecintoColocado1 VARCHAR(100),
    DPD_PrecintoColocado2 VARCHAR(100),
    DPD_PrecintoColocado3 VARCHAR(100),
    DPD_MarcaRetirado VARCHAR(100),
    DPD_MarcaRetiradoAbreviatura VARCHAR(20),
    DPD_ModeloRetirado VARCHAR(100),
    DPD_TensionRetirado VARCHAR(50),
    DPD_ClaseRetirado VARCHAR(50),
    DPD_HilosRetirado VARCHAR(50),
    DPD_CorrienteMinRetirado VARCHAR(20),
    DPD_CorrienteMaxRetirado VARCHAR(20),
    DPD_FaseRetirado VARCHAR(50),
    DPD_SerieRetirado VARCHAR(100),
    DPD_AnioFabricacionRetirado VARCHAR(10),
    DPD_LecturaRetirado VARCHAR(50),
    DPD_PrecintoTipoRetirado VARCHAR(50),
    DPD_PrecintoColorRetirado VARCHAR(50),
    DPD_PrecintoRetirado1 VARCHAR(100),
    DPD_PrecintoRetirado2 VARCHAR(100),
    DPD_PrecintoRetirado3 VARCHAR(100),
    DPD_ObservacionDatosMedidor VARCHAR(500),
    DPD_Realizado INT,
    DPD_Observacion VARCHAR(1000),
    DPD_MotivoNoRealizado VARCHAR(500),
    DPD_CodigoImpedimento VARCHAR(50),
    DPD_SubCodigoImpedimento1 VARCHAR(50),
    DPD_SubCodigoImpedimento2 VARCHAR(50),
    DPD_UsuarioPresenteNombre VARCHAR(200),
    DPD_UsuarioPresenteTipoDni VARCHAR(20),
    DPD_UsuarioPresenteDni VARCHAR(20),
    DPD_UsuarioPresenteParentesco VARCHAR(100),
    DPD_Borrador INT,
    DPD_SincronizarDoc INT DEFAULT 0,
    DPD_CodigoDoc VARCHAR(100),
    DPD_HoraInicioDigitacion DATETIME,
    DPD_HoraFinDigitacion DATETIME,
    DPD_Fecha DATETIME,
    DPD_FechaActualizacion DATETIME,
    PRIMARY KEY (DPD_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE D_MaterialUtilizado (
    DMU_Id INT NOT NULL AUTO_INCREMENT,
    DPD_Id INT,
    ALM_Id INT,
    DMU_Cantidad DOUBLE,
    DMU_Tipo VARCHAR(10),
    DMU_Fecha DATETIME,
    DMU_FechaActualizacion DATETIME,
    PRIMARY KEY (DMU_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE D_MaterialRecupero (
    DMR_Id INT NOT NULL AUTO_INCREMENT,
    DPD_Id INT,
    ALS_Id INT,
    DMR_Index VARCHAR(10),
    DMR_Nombre VARCHAR(150),
    DMR_Cantidad DOUBLE,
    DMR_Fecha DATETIME,
    DMR_FechaActualizacion DATETIME,
    PRIMARY KEY (DMR_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE D_TipoImpedimento (
    DTI_Id INT NOT NULL AUTO_INCREMENT,
    DTI_Codigo VARCHAR(50),
    PRIMARY KEY (DTI_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE D_SubTipoImpedimento (
    DSTI_Id INT NOT NULL AUTO_INCREMENT,
    DTI_Id INT,
    DSTI_Codigo VARCHAR(50),
    PRIMARY KEY (DSTI_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Datos iniciales --------------------------------------------------------------------------

-- Permiso 1: administrador (las listas de Configuración ocultan el id 1).
INSERT INTO S_Permiso (SPER_Id, SPER_Nombre, SPER_Fecha) VALUES (1, 'Administrador', NOW());

-- Módulos que el código consulta con PermissionRepository.GetByPermission:
-- 1 DigitationHomeView, 3 PersonalHomeView, 7 StoreHomeViewModel.
INSERT INTO S_Modulo (SMOD_Id, SMOD_Nombre, SMOD_NombreComercial) VALUES
    (1, 'Digitation', 'Digitación'),
    (3, 'Personal', 'Personal'),
    (7, 'Store', 'Almacén');

INSERT INTO S_DetallePermiso (SPER_Id, SMOD_Id, SDP_Registrar, SDP_Leer, SDP_Editar, SDP_Eliminar, SDP_Fecha) VALUES
    (1, 1, 1, 1, 1, 1, NOW()),
    (1, 3, 1, 1, 1, 1, NOW()),
    (1, 7, 1, 1, 1, 1, NOW());

-- Primer administrador: DNI 12345678, contraseña admin123 (cámbiela tras el primer ingreso).
INSERT INTO U_Usuarios (U_Id, U_Nombre, U_NombreSegundo, U_ApellidoPaterno, U_ApellidoMaterno, U_Dni, U_Contrasenia, U_Estado, SPER_Id, U_Fecha)
    VALUES (1, 'Administrador', '', 'General', '', '12345678', 'admin123', 1, 1, NOW());

-- Entorno inicial del administrador: código de entorno 1 (cliente 2, año 2026).
-- Las listas de años ofrecen solo AANO_Id > 1, por eso el año lleva el id 2.
-- El cliente lleva el id 2: Export2 y los formularios de Digitación tienen formatos para 2, 3 y 4.
INSERT INTO ADM_Anio (AANO_Id, AANO_Nombre) VALUES (2, '2026');
INSERT INTO ADM_Cliente (ACLI_Id, ACLI_Nombre, ACLI_Ruc, ACLI_Sede, ACLI_Fecha) VALUES (2, 'SelviVia', '00000000000', NULL, NOW());
INSERT INTO ADM_ClienteNormaAnio (ACNA_Id, AANO_Id, ACLI_Id, ANOR_Id, ACNA_Fecha) VALUES (1, 2, 2, 0, NOW());
INSERT INTO ADM_EntornoPermiso (AEP_Id, U_Id, ACNA_Id, AEP_Fecha) VALUES (1, 1, 1, NOW());

-- Proyectos de almacén 1-4 (MainViewModel, MainRepository.GetByProyecto) y los del cliente 2.
INSERT INTO AL_ProyectoDetalle (ALPD_Id, ALPD_Nombre) VALUES
    (1, 'Reemplazo'),
    (2, 'Concentrado'),
    (3, 'Chosica'),
    (4, 'Cañete');
INSERT INTO AL_Proyecto (ALP_Id, ACLI_Id, ALPD_Id) VALUES (1, 2, 1), (2, 2, 2), (3, 2, 3), (4, 2, 4);

-- Catálogos que el código usa por id fijo.
-- Tipo de equipo 1 (medidor): Digitación abre las marcas con 1 y consulta AEQT_Id=1.
INSERT INTO A_EquipoTipo (AEQT_Id, AEQT_Tipo, AEQT_Fecha) VALUES (1, 'Medidor', NOW());
-- Cargo 1 (inspector): Digitación filtra el personal con RRHHC_Id = 1; cargo 2: filtro Asistente de Personal.
INSERT INTO RRHH_Cargo (RRHHC_Id, RRHHC_Cargo, RRHHC_Color, RRHHC_Fecha) VALUES
    (1, 'Inspector', '#2E86C1', NOW()),
    (2, 'Asistente', '#28B463', NOW());
-- Tipos de documento del formulario de Personal.
INSERT INTO S_TipoDocumentoIdentidad (STD_Id, STD_Nombre, STD_Fecha) VALUES
    (1, 'DNI', NOW()),
    (2, 'Carné de extranjería', NOW()),
    (3, 'Pasaporte', NOW());
-- Categorías y subcategorías de almacén: las series de medidor van en la subcategoría 1 y
-- el formulario de contraste lista cada material LDS por su subcategoría fija.
INSERT INTO AL_Categoria (ALC_Id, ALC_Nombre) VALUES (1, 'Medidores'), (2, 'Materiales');
INSERT INTO AL_SubCategoria (ALS_Id, ALC_Id, ALS_Nombre) VALUES
    (1, 1, 'Medidor'),
    (3, 2, 'Loza'),
    (4, 2, 'ITM'),
    (5, 2, 'Fusible'),
    (6, 2, 'Mica'),
    (7, 2, 'Conductor'),
    (9, 2, 'Tapa'),
    (10, 2, 'Tablero'),
    (11, 2, 'Cerradura'),
    (12, 2, 'Tornillo'),
    (14, 2, 'Riel'),
    (17, 2, 'Antirrobo');
-- Características de los modelos de medidor; las fases con los ids que usa el contraste.
INSERT INTO C_Tipo (CT_Id, CT_Tipo, CT_Fecha) VALUES (1, 'Electrónico', NOW()), (2, 'Electromecánico', NOW());
INSERT INTO C_ClasePrecision (CCP_Id, CCP_ClasePrecision, CCP_Fecha) VALUES (1, '1', NOW()), (2, '2', NOW());
INSERT INTO C_Fase (CFS_Id, CFS_Fase, CFS_Fecha) VALUES (1, 'Monofásico', NOW()), (2, 'Trifásico', NOW());
INSERT INTO C_Hilos (CH_Id, CH_Hilos, CH_Fecha) VALUES (1, '2', NOW()), (2, '3', NOW()), (3, '4', NOW());
INSERT INTO S_UnidadMedida (SUM_Id, SUM_UnidadMedida, SUM_Fecha) VALUES (1, 'rev/kWh', NOW()), (2, 'imp/kWh', NOW());
-- Códigos de impedimento de las producciones no efectivas.
INSERT INTO D_TipoImpedimento (DTI_Id, DTI_Codigo) VALUES (1, 'CLIENTE AUSENTE'), (2, 'PREDIO CERRADO'), (3, 'OPOSICIÓN');
INSERT INTO D_SubTipoImpedimento (DSTI_Id, DTI_Id, DSTI_Codigo) VALUES
    (1, 1, 'SIN RESPUESTA'),
    (2, 2, 'PREDIO DESHABITADO'),
    (3, 3, 'NO PERMITE EL INGRESO');
-- Tipos de exportación 1-3 y su formato: AddConfigurationExportacion y GetByConfiguracionExport("1".."3").
INSERT INTO ADM_TiposExportacion (ATE_Id, ATE_Nombre, ATE_Formato) VALUES
    (1, 'Semanal', 1),
    (2, 'Impedimentos', 2),
    (3, 'Fuera de clase', 3);
-- Campos 1-10 que AddConfigurationCampos habilita por entorno.
INSERT INTO ADM_Campos (ACM_Id, ACM_Campo) VALUES
    (1, 'Campo 1'), (2, 'Campo 2'), (3, 'Campo 3'), (4, 'Campo 4'), (5, 'Campo 5'),
    (6, 'Campo 6'), (7, 'Campo 7'), (8, 'Campo 8'), (9, 'Campo 9'), (10, 'Campo 10');
-- Periodos de vida útil: StoreHomeRepository cuenta 1 día, 2 semana, 3 mes y otro id año.
INSERT INTO AL_VidaUtil (ALAV_Id, ALAV_Nombre) VALUES (1, 'Día'), (2, 'Semana'), (3, 'Mes'), (4, 'Año');
-- Tipo de programación 1: valor por defecto de D_SemanaDetalle.ATP_Id.
INSERT INTO ADM_TipoProgramacion (ATP_Id, ATP_Nombre) VALUES (1, 'Programación');
