/*
 * Reads and writes the characteristic rows of meter models in C_ModeloDetalle, plus the lookup
 * tables for type, precision class, phase, wires and measuring unit that those rows point to.
 * GetByAll turns one model's rows into display text for a list. The lookup loaders fill the
 * selectors, and GetByModeloCaracteristica loads one row back as ids for editing, using -1 where a
 * lookup is missing. The duplicate checks Validate and ValidateEdit, and the delete checks
 * ValidateDelete and ValidateModeloCaracteristicasEquipo, are separate from Add, Edit and Delete.
 * The write methods do not call them, so a caller runs each check before its write. No state is
 * kept between calls.
 */
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Linq;
using SyteZo.Models;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Data access for C_ModeloDetalle rows (the characteristics of a meter model) and the lookup
    /// tables they point to. Every method opens its own connection and disposes of it on return.
    /// </summary>
    public class OperationsModeloCaracteristicaRepository : RepositoryBase, IOperationsModeloCaracteristicaRepository
    {
        /// <summary>
        /// Loads a model together with its brand. An unknown id returns null, and so does a model
        /// whose brand row is missing, because of the inner join. The date columns are selected but
        /// not mapped.
        /// </summary>
        public OperationsModeloCaracteristicaModel GetByModelo(int _id)
        {
            // Stays null unless the reader returns a row, so callers must handle a null result.
            OperationsModeloCaracteristicaModel model = null;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    // Open comes before ExecuteReader, which needs an open connection. Disposing
                    // of the connection at the end of the using block closes it.
                    connection.Open();
                    query.Connection = connection;
                    query.CommandText = "select ma.CM_Id as MarcaId, ma.CM_Marca as Marca, ma.CM_Abreviatura as Abreviatura, mo.CMO_Id as Id, mo.CMO_Modelo as Modelo, mo.CMO_FechaActualizacion as FechaActualizacion, mo.CMO_Fecha as Fecha from (C_Marca ma inner join C_Modelo mo on ma.CM_Id=mo.CM_Id) where mo.CMO_Id=@modelo";
                    // The id is bound as a parameter, not concatenated into the SQL text.
                    query.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader row = query.ExecuteReader())
                    {
                        // Only the first row is read. Any further rows the join returns are
                        // ignored.
                        if (row.Read())
                        {
                            // The (int) casts unbox the column values directly, so they only work
                            // while the id columns come back as 32-bit integers. Any other type
                            // throws InvalidCastException.
                            model = new OperationsModeloCaracteristicaModel
                            {
                                Id = (int)row["Id"],
                                Modelo = row["Modelo"].ToString(),
                                Marca = row["Marca"].ToString(),
                                Abreviatura = row["Abreviatura"].ToString(),
                                MarcaId = (int)row["MarcaId"]
                            };
                        }
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Builds the display list of one model's characteristics. Every lookup value is turned
        /// into ready-to-show text, and each row carries the caller's edit and delete permissions.
        /// With an empty datoSearch every row of the model is returned. With text, a row is kept
        /// when any of the eight searched columns contains it.
        /// </summary>
        public ObservableCollection<OperationsModeloCaracteristicaModel> GetByAll(int modelo, string datoSearch, PermissionModel _permissions)
        {
            // Filled in read order and returned as is. Callers get a new collection on each call.
            ObservableCollection<OperationsModeloCaracteristicaModel> rows = new ObservableCollection<OperationsModeloCaracteristicaModel>();

            // Stays empty for an empty search, so the SQL then ends at the model filter.
            string where = "";

            // A null search is not string.Empty, so the filter is still added, with the pattern
            // "%%". LIKE then keeps only rows where at least one listed column is non-null.
            if (datoSearch != string.Empty)
            {
                where += " and (t.CT_Tipo like @search";
                where += " or p.CCP_ClasePrecision like @search";
                where += " or f.CFS_Fase like @search";
                where += " or h.CH_Hilos like @search";
                where += " or md.CMOD_CorrienteMin like @search";
                where += " or md.CMOD_CorrienteMax like @search";
                where += " or um.SUM_UnidadMedida like @search";
                where += " or md.CMOD_Constante like @search)";
            }
            
            // The whole read runs on this one connection, and the collection is fully built before
            // it closes.
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // Left joins keep detail rows whose type, class, phase, wires or unit is
                    // missing. Only the model join is inner, so the model filter alone decides
                    // which rows appear.
                    query.CommandText = "select md.CMOD_Id as Id, mo.CMO_Modelo as Modelo, t.CT_Tipo as Tipo, p.CCP_ClasePrecision as Clase, f.CFS_Fase as Fase, h.CH_Hilos as Hilos, md.CMOD_CorrienteMin as CorrienteMin, md.CMOD_CorrienteMax as CorrienteMax, md.CMOD_Constante as Constante, um.SUM_UnidadMedida as UnidadMedida, md.CMOD_FechaActualizacion as FechaActualizacion, md.CMOD_Fecha as Fecha from (((((C_ModeloDetalle md inner join C_Modelo mo on md.CMO_Id = mo.CMO_Id) left join C_Tipo t on md.CT_Id = t.CT_Id) left join C_ClasePrecision p on md.CCP_Id = p.CCP_Id) left join C_Fase f on md.CFS_Id = f.CFS_Id) left join C_Hilos h on md.CH_Id = h.CH_Id) left join S_UnidadMedida um on md.SUM_Id = um.SUM_Id where mo.CMO_Id = @modelo" + where;
                    // The model id decides which model's rows are listed. An id with no rows gives
                    // an empty list.
                    query.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = modelo;
                    // One @search value serves all eight LIKE comparisons. The text is wrapped in
                    // % so it matches anywhere, and any % or _ the user types acts as a wildcard.
                    if (datoSearch != string.Empty) query.Parameters.AddWithValue("@search", "%" + datoSearch + "%");

                    // The finally block closes the connection even if the query or the row mapping
                    // throws. The exception still reaches the caller, and the using block then
                    // disposes of the connection.
                    try
                    {
                        using (MySqlDataReader data = query.ExecuteReader())
                        {
                            // With no rows the loop is skipped and rows stays empty.
                            if (data.HasRows)
                            {
                                // Fila is a 1-based counter in read order. The query has no ORDER
                                // BY, so numbering follows whatever order the server returns. An
                                // empty result gives an empty collection, never null.
                                int fila = 0;
                                while (data.Read())
                                {
                                    fila = fila + 1;
                                    OperationsModeloCaracteristicaModel rowValuateEquipo = new OperationsModeloCaracteristicaModel();
                                    rowValuateEquipo.Fila = fila;
                                    // Id is the detail row's own CMOD_Id, which later calls such
                                    // as GetByModeloCaracteristica, Edit and Delete take as their
                                    // key.
                                    rowValuateEquipo.Id = (int)data["Id"];
                                    rowValuateEquipo.Modelo = data["Modelo"].ToString();
                                    // Tipo, Clase and Fase come from left joins. A missing lookup
                                    // therefore shows here as an empty string, not the "-" used
                                    // for Hilos, current range and constant.
                                    rowValuateEquipo.Tipo = data["Tipo"].ToString();
                                    rowValuateEquipo.Clase = data["Clase"].ToString();
                                    rowValuateEquipo.Fase = data["Fase"].ToString();
                                    // With no minimum the range shows "-". A minimum without a
                                    // maximum shows just the minimum. Both give "min/max", e.g. 5
                                    // and 100 give "5/100". Database nulls read as "" through
                                    // ToString(), and these checks rely on that.
                                    rowValuateEquipo.AlcanceCorriente = (data["CorrienteMin"].ToString()) == "" ? "-" : (data["CorrienteMax"].ToString()) == "" ? data["CorrienteMin"].ToString() : data["CorrienteMin"].ToString() + "/" + data["CorrienteMax"].ToString();
                                    // A missing wires value shows as "-", for example when CH_Id
                                    // is NULL after an Add with no wires chosen.
                                    rowValuateEquipo.Hilos = (data["Hilos"].ToString()) == "" ? "-" : data["Hilos"].ToString();
                                    // The constant and unit are joined by one space, e.g. "1600"
                                    // and "U" give "1600 U". A missing unit leaves a trailing
                                    // space, and a missing constant gives "-".
                                    rowValuateEquipo.ConstanteMedidor = (data["Constante"].ToString()) == "" ? "-" : data["Constante"].ToString() + " " + data["UnidadMedida"].ToString();
                                    // Permissions are copied onto every row. _permissions is read
                                    // only inside the loop, so a null value fails only when rows
                                    // exist.
                                    rowValuateEquipo.PermissionEditar = _permissions.PermissionEditar;
                                    rowValuateEquipo.PermissionEliminar = _permissions.PermissionEliminar;
                                    // Dates are turned into text with ToString, so their format
                                    // follows the current culture of the running thread. A NULL
                                    // date gives "".
                                    rowValuateEquipo.FechaActualizacion = data["FechaActualizacion"].ToString();
                                    rowValuateEquipo.FechaRegistro = data["Fecha"].ToString();

                                    // Each row is added as soon as it is built, so an
                                    // ObservableCollection bound to a view raises one change event
                                    // per row.
                                    rows.Add(rowValuateEquipo);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The reader is disposed before this runs, because its using block ends
                        // inside the try.
                        connection.Close();
                    }
                }
            }

            // Never null. An empty result or a filter that matches nothing gives an empty
            // collection.
            return rows;
        }

        /// <summary>
        /// Lookup list for the type selector; only TipoId, Tipo, the dates and Fila are filled. The
        /// class, phase, wires and unit loaders below follow the same pattern for their own tables,
        /// each filling only its own id and name.
        /// </summary>
        public ObservableCollection<OperationsModeloCaracteristicaModel> GetByTipo()
        {
            // A new collection per call. The caller binds it to a selector.
            ObservableCollection<OperationsModeloCaracteristicaModel> rows = new ObservableCollection<OperationsModeloCaracteristicaModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // No WHERE or ORDER BY, so every C_Tipo row is returned in whatever order the
                    // server gives.
                    query.CommandText = "select t.CT_Id as Id, t.CT_Tipo as Tipo, t.CT_FechaActualizacion as FechaActualizacion, t.CT_Fecha as Fecha from C_Tipo t";

                    try
                    {
                        using (MySqlDataReader data = query.ExecuteReader())
                        {
                            if (data.HasRows)
                            {
                                // Fila restarts at 1 on each call. For example, three types get
                                // Fila 1, 2 and 3.
                                int fila = 0;
                                while (data.Read())
                                {
                                    fila = fila + 1;
                                    OperationsModeloCaracteristicaModel rowValuateEquipo = new OperationsModeloCaracteristicaModel();
                                    rowValuateEquipo.Fila = fila;
                                    // The key goes into TipoId, not Id. Id is left unset on these
                                    // rows, so a selected item is read through TipoId.
                                    rowValuateEquipo.TipoId = (int)data["Id"];
                                    rowValuateEquipo.Tipo = data["Tipo"].ToString();
                                    rowValuateEquipo.FechaActualizacion = data["FechaActualizacion"].ToString();
                                    rowValuateEquipo.FechaRegistro = data["Fecha"].ToString();

                                    rows.Add(rowValuateEquipo);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Lists every precision class for the class selector, numbered by Fila in read order.
        /// </summary>
        public ObservableCollection<OperationsModeloCaracteristicaModel> GetByClase()
        {
            ObservableCollection<OperationsModeloCaracteristicaModel> rows = new ObservableCollection<OperationsModeloCaracteristicaModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // No filter or ordering, so every row of C_ClasePrecision is returned in
                    // server order.
                    query.CommandText = "select CCP_Id as Id, CCP_ClasePrecision as Clase, CCP_FechaActualizacion as FechaActualizacion, CCP_Fecha as Fecha from C_ClasePrecision";

                    try
                    {
                        using (MySqlDataReader data = query.ExecuteReader())
                        {
                            if (data.HasRows)
                            {
                                int fila = 0;
                                while (data.Read())
                                {
                                    fila = fila + 1;
                                    OperationsModeloCaracteristicaModel rowValuateEquipo = new OperationsModeloCaracteristicaModel();
                                    rowValuateEquipo.Fila = fila;
                                    // The key goes into ClaseId, which is the field Add, Edit and
                                    // the duplicate checks read for @clase.
                                    rowValuateEquipo.ClaseId = (int)data["Id"];
                                    rowValuateEquipo.Clase = data["Clase"].ToString();
                                    rowValuateEquipo.FechaActualizacion = data["FechaActualizacion"].ToString();
                                    rowValuateEquipo.FechaRegistro = data["Fecha"].ToString();

                                    rows.Add(rowValuateEquipo);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Lists every phase for the phase selector, numbered by Fila in read order.
        /// </summary>
        public ObservableCollection<OperationsModeloCaracteristicaModel> GetByFase()
        {
            ObservableCollection<OperationsModeloCaracteristicaModel> rows = new ObservableCollection<OperationsModeloCaracteristicaModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // No filter or ordering, so every row of C_Fase is returned.
                    query.CommandText = "select CFS_Id as Id, CFS_Fase as Fase, CFS_FechaActualizacion as FechaActualizacion, CFS_Fecha as Fecha from C_Fase";

                    try
                    {
                        using (MySqlDataReader data = query.ExecuteReader())
                        {
                            if (data.HasRows)
                            {
                                int fila = 0;
                                while (data.Read())
                                {
                                    fila = fila + 1;
                                    OperationsModeloCaracteristicaModel rowValuateEquipo = new OperationsModeloCaracteristicaModel();
                                    rowValuateEquipo.Fila = fila;
                                    // The key goes into FaseId, which Add, Edit and the duplicate
                                    // checks bind as @fase.
                                    rowValuateEquipo.FaseId = (int)data["Id"];
                                    rowValuateEquipo.Fase = data["Fase"].ToString();
                                    rowValuateEquipo.FechaActualizacion = data["FechaActualizacion"].ToString();
                                    rowValuateEquipo.FechaRegistro = data["Fecha"].ToString();

                                    rows.Add(rowValuateEquipo);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Lists every wires option for the wires selector, numbered by Fila in read order.
        /// </summary>
        public ObservableCollection<OperationsModeloCaracteristicaModel> GetByHilos()
        {
            ObservableCollection<OperationsModeloCaracteristicaModel> rows = new ObservableCollection<OperationsModeloCaracteristicaModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // No filter or ordering, so every row of C_Hilos is returned.
                    query.CommandText = "select CH_Id as Id, CH_Hilos as Hilos, CH_FechaActualizacion as FechaActualizacion, CH_Fecha as Fecha from C_Hilos";

                    try
                    {
                        using (MySqlDataReader data = query.ExecuteReader())
                        {
                            if (data.HasRows)
                            {
                                int fila = 0;
                                while (data.Read())
                                {
                                    fila = fila + 1;
                                    OperationsModeloCaracteristicaModel rowValuateEquipo = new OperationsModeloCaracteristicaModel();
                                    rowValuateEquipo.Fila = fila;
                                    // The key goes into HilosId. A value above 0 is what makes Add
                                    // and Edit store it and the duplicate checks compare it.
                                    rowValuateEquipo.HilosId = (int)data["Id"];
                                    rowValuateEquipo.Hilos = data["Hilos"].ToString();
                                    rowValuateEquipo.FechaActualizacion = data["FechaActualizacion"].ToString();
                                    rowValuateEquipo.FechaRegistro = data["Fecha"].ToString();

                                    rows.Add(rowValuateEquipo);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Lists every measuring unit for the unit selector, numbered by Fila in read order.
        /// </summary>
        public ObservableCollection<OperationsModeloCaracteristicaModel> GetByUnidadMedida()
        {
            ObservableCollection<OperationsModeloCaracteristicaModel> rows = new ObservableCollection<OperationsModeloCaracteristicaModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // No filter or ordering, so every row of S_UnidadMedida is returned.
                    query.CommandText = "select SUM_Id as Id, SUM_UnidadMedida as UnidadMedida, SUM_FechaActualizacion as FechaActualizacion, SUM_Fecha as Fecha from S_UnidadMedida";

                    try
                    {
                        using (MySqlDataReader data = query.ExecuteReader())
                        {
                            if (data.HasRows)
                            {
                                int fila = 0;
                                while (data.Read())
                                {
                                    fila = fila + 1;
                                    OperationsModeloCaracteristicaModel rowValuateEquipo = new OperationsModeloCaracteristicaModel();
                                    rowValuateEquipo.Fila = fila;
                                    // The key goes into UnidadMedidaId. As with HilosId, only a
                                    // value above 0 is stored or compared.
                                    rowValuateEquipo.UnidadMedidaId = (int)data["Id"];
                                    rowValuateEquipo.UnidadMedida = data["UnidadMedida"].ToString();
                                    rowValuateEquipo.FechaActualizacion = data["FechaActualizacion"].ToString();
                                    rowValuateEquipo.FechaRegistro = data["Fecha"].ToString();

                                    rows.Add(rowValuateEquipo);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Duplicate check before Add. It returns true when a row of the same model already has
        /// these characteristics. For example, with ModeloId 3, TipoId 1, ClaseId 2, FaseId 1,
        /// currents "5" and "100" and HilosId 0, a stored row with those values and CH_Id 4 still
        /// counts as a duplicate, because the wires value is not compared when unset.
        /// </summary>
        public bool Validate(OperationsModeloCaracteristicaModel datos)
        {
            bool validate;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    // The connection is opened before ExecuteScalar runs, and it closes when the
                    // using block disposes of it.
                    connection.Open();
                    query.Connection = connection;

                    // Hilos, constant and unit are compared only when set (id above 0, non-empty
                    // text), so an unset optional field matches any stored value, including NULL.
                    // A positive Id narrows the check to that one record.
                    string where_opt = "";
                    // For a new record Id is expected to be 0, so no id clause is added and the
                    // check covers all of the model's rows.
                    if (datos.Id > 0)
                    {
                        where_opt += " AND CMOD_Id=@id";
                    }
                    if (datos.HilosId > 0)
                    {
                        where_opt += " AND CH_Id=@hilos";
                    }
                    if (!string.IsNullOrEmpty(datos.Constante))
                    {
                        where_opt += " AND CMOD_Constante=@constante";
                    }
                    if (datos.UnidadMedidaId > 0)
                    {
                        where_opt += " AND SUM_Id=@unidadMedida";
                    }

                    // Type, class, phase and both currents are always compared, so a stored NULL
                    // in any of them never matches.
                    query.CommandText = "select * from C_ModeloDetalle where CMO_Id=@modelo and CT_Id=@tipo and CCP_Id=@clase and CFS_Id=@fase and CMOD_CorrienteMin=@corrienteMin and CMOD_CorrienteMax=@corrienteMax " + where_opt;
                    // Parameters are bound by name, so their order here does not need to follow
                    // their order in the SQL text.
                    if (datos.Id > 0) query.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    query.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = datos.ModeloId;
                    query.Parameters.Add("@tipo", MySqlDbType.VarChar).Value = datos.TipoId;
                    query.Parameters.Add("@clase", MySqlDbType.VarChar).Value = datos.ClaseId;
                    query.Parameters.Add("@fase", MySqlDbType.VarChar).Value = datos.FaseId;
                    // The currents are passed as the text held in the model and compared with the
                    // stored columns by the server.
                    query.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = datos.CorrienteMin;
                    query.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = datos.CorrienteMax;
                    if (datos.HilosId > 0) query.Parameters.Add("@hilos", MySqlDbType.VarChar).Value = datos.HilosId;
                    if (datos.Constante != string.Empty) query.Parameters.Add("@constante", MySqlDbType.VarChar).Value = datos.Constante;
                    if (datos.UnidadMedidaId > 0) query.Parameters.Add("@unidadMedida", MySqlDbType.VarChar).Value = datos.UnidadMedidaId;

                    // ExecuteScalar returns null only when no row matches, so true means a
                    // duplicate exists. A null first column comes back as DBNull and still counts
                    // as found.
                    validate = (query.ExecuteScalar() == null) ? false : true;
                }
            }

            // True means a match was found, and the caller treats it as a duplicate.
            return validate;
        }

        /// <summary>
        /// Inserts one characteristic row. It does no duplicate check itself, so Validate is run
        /// first by the caller.
        /// </summary>
        public void Add(OperationsModeloCaracteristicaModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;

                    // The new CMOD_Id is not read back, so a caller that needs it reloads the
                    // list.
                    query.CommandText = "insert into C_ModeloDetalle (CMO_Id, CT_Id, CCP_Id, CFS_Id, CMOD_CorrienteMin, CMOD_CorrienteMax, CH_Id, CMOD_Constante, SUM_Id, CMOD_Fecha) values (@modelo,@tipo,@clase,@fase,@corrienteMin,@corrienteMax,@hilos,@constante,@unidadMedida,now())";
                    // AddWithValue infers each parameter's type from the .NET value held in the
                    // model.
                    query.Parameters.AddWithValue("@modelo", datos.ModeloId);
                    query.Parameters.AddWithValue("@tipo", datos.TipoId);
                    query.Parameters.AddWithValue("@clase", datos.ClaseId);
                    query.Parameters.AddWithValue("@fase", datos.FaseId);
                    query.Parameters.AddWithValue("@corrienteMin", datos.CorrienteMin);
                    query.Parameters.AddWithValue("@corrienteMax", datos.CorrienteMax);
                    // Unset optional fields pass null instead of 0 or "", so no lookup id is
                    // stored for them. CMOD_Fecha comes from the server clock, and
                    // CMOD_FechaActualizacion is left for Edit to set.
                    if (datos.HilosId > 0) query.Parameters.AddWithValue("@hilos", datos.HilosId); else query.Parameters.AddWithValue("@hilos", null);
                    if (datos.Constante != string.Empty) query.Parameters.AddWithValue("@constante", datos.Constante); else query.Parameters.AddWithValue("@constante", null);
                    if (datos.UnidadMedidaId > 0) query.Parameters.AddWithValue("@unidadMedida", datos.UnidadMedidaId); else query.Parameters.AddWithValue("@unidadMedida", null);

                    // A database error, such as a broken foreign key, comes back as a
                    // MySqlException and is not caught here.
                    query.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads one characteristic row as ids rather than display text, for filling an edit form
        /// whose selectors match on TipoId, ClaseId, FaseId, HilosId and UnidadMedidaId.
        /// </summary>
        public OperationsModeloCaracteristicaModel GetByModeloCaracteristica(int _id)
        {
            // Stays null when no detail row has this id.
            OperationsModeloCaracteristicaModel model = null;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // Here Modelo is aliased to the model's id, not its name as in GetByAll, and
                    // the lookup ids are read from the joined tables, not from C_ModeloDetalle.
                    query.CommandText = "select md.CMOD_Id as Id, mo.CMO_Id as Modelo, t.CT_Id as Tipo, p.CCP_Id as Clase, f.CFS_Id as Fase, h.CH_Id as Hilos, md.CMOD_CorrienteMin as CorrienteMin, md.CMOD_CorrienteMax as CorrienteMax, md.CMOD_Constante as Constante, um.SUM_Id as UnidadMedida from (((((C_ModeloDetalle md inner join C_Modelo mo on md.CMO_Id = mo.CMO_Id) left join C_Tipo t on md.CT_Id = t.CT_Id) left join C_ClasePrecision p on md.CCP_Id = p.CCP_Id) left join C_Fase f on md.CFS_Id = f.CFS_Id) left join C_Hilos h on md.CH_Id = h.CH_Id) left join S_UnidadMedida um on md.SUM_Id = um.SUM_Id where md.CMOD_Id = @id";
                    // The detail row's own CMOD_Id is the key. The inner join on C_Modelo also
                    // drops a row whose model no longer exists, which returns null.
                    query.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader row = query.ExecuteReader())
                    {
                        // At most the first row is mapped.
                        if (row.Read())
                        {
                            // A missing lookup arrives as DBNull, whose ToString() is "", so the
                            // empty-string test is what turns it into -1; the null test never
                            // fires for database nulls. Because of the left joins, an id pointing
                            // at a lookup row that no longer exists also yields -1. Since -1 is
                            // not above 0, Validate, Add and Edit treat such hilos and unit values
                            // as unset.
                            model = new OperationsModeloCaracteristicaModel
                            {
                                Id = (int)row["Id"],
                                ModeloId = (int)row["Modelo"],
                                TipoId = (row["Tipo"] == null || row["Tipo"].ToString() == "") ? -1 : (int)row["Tipo"],
                                ClaseId = (row["Clase"] == null || row["Clase"].ToString() == "") ? -1 : (int)row["Clase"],
                                FaseId = (row["Fase"] == null || row["Fase"].ToString() == "") ? -1 : (int)row["Fase"],
                                HilosId = (row["Hilos"] == null || row["Hilos"].ToString() == "") ? -1 : (int)row["Hilos"],
                                CorrienteMin = row["CorrienteMin"].ToString(),
                                CorrienteMax = row["CorrienteMax"].ToString(),
                                Constante = row["Constante"].ToString(),
                                UnidadMedidaId = (row["UnidadMedida"] == null || row["UnidadMedida"].ToString() == "") ? -1 : (int)row["UnidadMedida"]
                            };
                        }
                    }
                }
            }

            // Null when nothing matched. Otherwise the model can be passed to ValidateEdit and
            // Edit once changed.
            return model;
        }
        /// <summary>
        /// True when any row in A_Equipo still references this characteristic. Delete does not run
        /// this check itself.
        /// </summary>
        public bool ValidateModeloCaracteristicasEquipo(OperationsModeloCaracteristicaModel datos)
        {
            bool validate;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;

                    // Any matching A_Equipo row is enough. The columns it returns are not used
                    // beyond the null test.
                    query.CommandText = "select * from A_Equipo where CMOD_Id=@id ";
                    // Only datos.Id is read from the model. The other fields are ignored.
                    query.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;

                    validate = (query.ExecuteScalar() == null) ? false : true;
                }
            }

            // True means at least one equipment row uses this characteristic.
            return validate;
        }
        /// <summary>
        /// Duplicate check before Edit. For example, when saving record 7 unchanged, its own row is
        /// skipped and the result is false. If record 9 of the same model already has the same
        /// type, class, phase and currents, the result is true.
        /// </summary>
        public bool ValidateEdit(OperationsModeloCaracteristicaModel datos)
        {
            bool validate;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;

                    // There is no optional id clause as in Validate, because the fixed text below
                    // always excludes datos.Id.
                    string where_opt = "";
                    if (datos.HilosId > 0)
                    {
                        where_opt += " AND CH_Id=@hilos";
                    }
                    if (datos.Constante != string.Empty)
                    {
                        where_opt += " AND CMOD_Constante=@constante";
                    }
                    if (datos.UnidadMedidaId > 0)
                    {
                        where_opt += " AND SUM_Id=@unidadMedida";
                    }

                    // Excluding the record's own CMOD_Id keeps an unchanged save from matching
                    // itself as a duplicate. The optional fields follow the same rule as in
                    // Validate.
                    query.CommandText = "select * from C_ModeloDetalle where CMOD_Id<>@id and CMO_Id=@modelo and CT_Id=@tipo and CCP_Id=@clase and CFS_Id=@fase and CMOD_CorrienteMin=@corrienteMin and CMOD_CorrienteMax=@corrienteMax " + where_opt;
                    // Always bound, since the fixed SQL text always uses @id.
                    query.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    query.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = datos.ModeloId;
                    query.Parameters.Add("@tipo", MySqlDbType.VarChar).Value = datos.TipoId;
                    query.Parameters.Add("@clase", MySqlDbType.VarChar).Value = datos.ClaseId;
                    query.Parameters.Add("@fase", MySqlDbType.VarChar).Value = datos.FaseId;
                    query.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = datos.CorrienteMin;
                    query.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = datos.CorrienteMax;
                    if (datos.HilosId > 0) query.Parameters.Add("@hilos", MySqlDbType.VarChar).Value = datos.HilosId;
                    if (datos.Constante != string.Empty) query.Parameters.Add("@constante", MySqlDbType.VarChar).Value = datos.Constante;
                    if (datos.UnidadMedidaId > 0) query.Parameters.Add("@unidadMedida", MySqlDbType.VarChar).Value = datos.UnidadMedidaId;

                    // True means another row would collide with the edited values.
                    validate = (query.ExecuteScalar() == null) ? false : true;
                }
            }

            return validate;
        }

        /// <summary>
        /// Overwrites every characteristic column of one row and stamps CMOD_FechaActualizacion
        /// with the server time. It does no duplicate check itself, so ValidateEdit runs first.
        /// </summary>
        public void Edit(OperationsModeloCaracteristicaModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;
                    // Optional columns are always in the SET list, so clearing hilos, constant or
                    // unit in the form stores NULL through the null parameters added below.
                    // Because the match also includes CMO_Id, a ModeloId that differs from the
                    // stored one updates nothing and raises no error.
                    query.CommandText = "update C_ModeloDetalle set CT_Id=@tipo, CCP_Id=@clase, CFS_Id=@fase, CMOD_CorrienteMin=@corrienteMin, CMOD_CorrienteMax=@corrienteMax, CH_Id=@hilos, CMOD_Constante=@constante, SUM_Id=@unidadMedida, CMOD_FechaActualizacion=now() where CMOD_Id=@id and CMO_Id=@modelo";
                    // AddWithValue infers each type from the .NET value. The order here does not
                    // need to follow the SQL text, since binding is by name.
                    query.Parameters.AddWithValue("@tipo", datos.TipoId);
                    query.Parameters.AddWithValue("@clase", datos.ClaseId);
                    query.Parameters.AddWithValue("@fase", datos.FaseId);
                    query.Parameters.AddWithValue("@corrienteMin", datos.CorrienteMin);
                    query.Parameters.AddWithValue("@corrienteMax", datos.CorrienteMax);
                    if (datos.HilosId > 0) query.Parameters.AddWithValue("@hilos", datos.HilosId); else query.Parameters.AddWithValue("@hilos", null);
                    if (datos.Constante != string.Empty) query.Parameters.AddWithValue("@constante", datos.Constante); else query.Parameters.AddWithValue("@constante", null);
                    if (datos.UnidadMedidaId > 0) query.Parameters.AddWithValue("@unidadMedida", datos.UnidadMedidaId); else query.Parameters.AddWithValue("@unidadMedida", null);
                    // @id and @modelo feed only the WHERE clause, so neither the row id nor its
                    // model is changed by this update.
                    query.Parameters.AddWithValue("@id", datos.Id);
                    query.Parameters.AddWithValue("@modelo", datos.ModeloId);

                    // The affected-row count is not read, so the caller cannot tell from this
                    // method whether a row was updated.
                    query.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// True while a record with this id still exists.
        /// </summary>
        public bool ValidateDelete(OperationsModeloCaracteristicaModel datos)
        {
            bool validate;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;

                    // Any row with this CMOD_Id is enough. The columns returned are not used.
                    query.CommandText = "select * from C_ModeloDetalle where CMOD_Id=@id ";
                    query.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;

                    // True means the row is still present.
                    validate = (query.ExecuteScalar() == null) ? false : true;
                }
            }

            return validate;
        }

        /// <summary>
        /// Deletes by id only; an unknown id removes nothing and raises no error. References from
        /// A_Equipo are checked by ValidateModeloCaracteristicasEquipo, not here.
        /// </summary>
        public void Delete(int id)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand query = new MySqlCommand())
                {
                    connection.Open();
                    query.Connection = connection;

                    query.CommandText = "delete from C_ModeloDetalle where CMOD_Id=@id";
                    // The id is bound as a parameter, and AddWithValue takes its type from the
                    // int.
                    query.Parameters.AddWithValue("@id", id);

                    // A foreign-key refusal from the database comes back as a MySqlException and
                    // is not caught here.
                    query.ExecuteNonQuery();
                }
            }
        }

    }
}
