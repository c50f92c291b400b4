/*
 * Handles the per-module access flags of a permission, stored in S_DetallePermiso as one row for
 * each pair of permission id and module id. GetByPermiso and GetByModulo read the display names of
 * the permission and the module. GetByPermisoDetalle reads the four flags for a pair. Validate
 * reports whether that pair already has a row, which lets a caller choose between Edit, which
 * updates by the pair, and Add, which inserts it. Each method opens and disposes its own
 * connection from the inherited GetConnection.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;

namespace SyteZo.Repositories
{
    public class ConfigurationPermisosDetalleRepository : RepositoryBase, IConfigurationPermisosDetalleRepository
    {
        /// <summary>
        /// Returns only the id and name of the permission, placed in NombrePermiso; null when the
        /// id does not exist.
        /// </summary>
        public ConfigurationPermisosDetalleModel GetByPermiso(int _id)
        {
            ConfigurationPermisosDetalleModel permiso = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select SPER_Id as Id, SPER_Nombre as Nombre from S_Permiso where SPER_Id=@id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            permiso = new ConfigurationPermisosDetalleModel()
                            {
                                Id = (int)reader["Id"],
                                NombrePermiso = reader["Nombre"].ToString(),
                            };
                        }
                    }
                }
            }
            return permiso;
        }

        /// <summary>
        /// Uses the module's commercial name, SMOD_NombreComercial, as NombreModulo; null when the
        /// id does not exist.
        /// </summary>
        public ConfigurationPermisosDetalleModel GetByModulo(int _id)
        {
            ConfigurationPermisosDetalleModel permiso = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select SMOD_Id as Id, SMOD_NombreComercial as Nombre from S_Modulo where SMOD_Id=@id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            permiso = new ConfigurationPermisosDetalleModel()
                            {
                                Id = (int)reader["Id"],
                                NombreModulo = reader["Nombre"].ToString(),
                            };
                        }
                    }
                }
            }
            return permiso;
        }
        /// <summary>
        /// Looks up the flag row by the permission and module pair; returns null when the pair has
        /// no row yet, so a missing row and stored flags can be told apart.
        /// </summary>
        public ConfigurationPermisosDetalleModel GetByPermisoDetalle(int _idPermiso, int _idModulo)
        {
            ConfigurationPermisosDetalleModel permiso = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select SDP_Id as Id, SDP_Registrar as Registrar, SDP_Leer as Leer, SDP_Editar as Editar, SDP_Eliminar as Eliminar from S_DetallePermiso where SPER_Id=@idPermiso and SMOD_Id=@idModulo";
                    command.Parameters.Add("@idPermiso", MySqlDbType.VarChar).Value = _idPermiso;
                    command.Parameters.Add("@idModulo", MySqlDbType.VarChar).Value = _idModulo;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The flags are kept as strings through ToString, so whatever the
                            // columns store arrives as text, and a NULL column becomes an empty
                            // string.
                            permiso = new ConfigurationPermisosDetalleModel()
                            {
                                Id = (int)reader["Id"],
                                PermisoRegistrar = reader["Registrar"].ToString(),
                                PermisoEditar = reader["Editar"].ToString(),
                                PermisoEliminar = reader["Eliminar"].ToString(),
                                PermisoLeer = reader["Leer"].ToString(),

                            };
                        }
                    }
                }
            }
            return permiso;
        }
        /// <summary>
        /// True when a row already exists for datos.PermisoId and datos.ModuloId, which is the same
        /// key Edit uses in its WHERE clause.
        /// </summary>
        public bool Validate(ConfigurationPermisosDetalleModel datos)
        {
            bool flag;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select * from S_DetallePermiso where SPER_Id=@idPermiso and SMOD_Id=@idModulo";
                    command.Parameters.Add("@idPermiso", MySqlDbType.VarChar).Value = datos.PermisoId;
                    command.Parameters.Add("@idModulo", MySqlDbType.VarChar).Value = datos.ModuloId;
                    flag = command.ExecuteScalar() != null;
                }
            }
            return flag;
        }

        /// <summary>
        /// Updates the four flags and SDP_FechaActualizacion by the pair rather than by SDP_Id;
        /// when the pair has no row nothing is changed and no error is raised.
        /// </summary>
        public void Edit(ConfigurationPermisosDetalleModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "update S_DetallePermiso set SDP_Registrar=@registrar, SDP_Leer=@leer, SDP_Editar=@editar, SDP_Eliminar=@eliminar, SDP_FechaActualizacion=now() where SPER_Id=@idPermiso and SMOD_Id=@idModulo";
                    command.Parameters.AddWithValue("@idPermiso", datos.PermisoId);
                    command.Parameters.AddWithValue("@idModulo", datos.ModuloId);
                    command.Parameters.AddWithValue("@registrar", datos.PermisoRegistrar);
                    command.Parameters.AddWithValue("@leer", datos.PermisoLeer);
                    command.Parameters.AddWithValue("@editar", datos.PermisoEditar);
                    command.Parameters.AddWithValue("@eliminar", datos.PermisoEliminar);
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Inserts a new flag row for the pair stamped with the server time; the method does not
        /// check Validate first, so calling it for a pair that already exists depends on the
        /// table's own constraints.
        /// </summary>
        public void Add(ConfigurationPermisosDetalleModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "insert into S_DetallePermiso (SPER_Id,SMOD_Id,SDP_Registrar, SDP_Leer, SDP_Editar, SDP_Eliminar, SDP_Fecha) values (@idPermiso,@idModulo,@registrar,@leer,@editar,@eliminar,now())";
                    command.Parameters.AddWithValue("@idPermiso", datos.PermisoId);
                    command.Parameters.AddWithValue("@idModulo", datos.ModuloId);
                    command.Parameters.AddWithValue("@registrar", datos.PermisoRegistrar);
                    command.Parameters.AddWithValue("@leer", datos.PermisoLeer);
                    command.Parameters.AddWithValue("@editar", datos.PermisoEditar);
                    command.Parameters.AddWithValue("@eliminar", datos.PermisoEliminar);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
