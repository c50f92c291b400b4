/*
 * Reads the S_DetallePermiso row for a module and a permission id, and turns its four flags
 * (register, read, edit, delete) into the strings "Visible" or "Collapsed". The resulting
 * PermissionModel supplies the PermissionEditar and PermissionEliminar values that
 * OperationsModeloRepository.GetByAll copies onto each listed model. Only the first matching row
 * is used.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;

namespace SyteZo.Repositories
{
    public class PermissionRepository : RepositoryBase, IPermissionRepository
    {
        public PermissionModel GetByPermission(int _idModulo, int _idPermission)
        {
            PermissionModel _values = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select SDP_Id as Id, SDP_Registrar as Registrar, SDP_Leer as Leer, SDP_Editar as Editar, SDP_Eliminar as Eliminar from S_DetallePermiso where SMOD_Id=@idModulo and SPER_Id=@idPermission";
                    command.Parameters.Add("@idModulo", MySqlDbType.VarChar).Value = _idModulo;
                    command.Parameters.Add("@idPermission", MySqlDbType.VarChar).Value = _idPermission;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A flag becomes "Visible" only when its text is exactly "1". A 0, any
                            // other value, or a NULL (which reads as an empty string) yields
                            // "Collapsed".
                            _values = new PermissionModel
                            {
                                Id = (int)reader["Id"],
                                PermissionRegistrar = reader["Registrar"].ToString() == "1" ? "Visible" : "Collapsed",
                                PermissionLeer = reader["Leer"].ToString() == "1" ? "Visible" : "Collapsed",
                                PermissionEditar = reader["Editar"].ToString() == "1" ? "Visible" : "Collapsed",
                                PermissionEliminar = reader["Eliminar"].ToString() == "1" ? "Visible" : "Collapsed",
                            };
                        }
                    }
                }
            }
                // Null when the module and permission pair has no row, so callers must check for
                // it before reading the flags.
                return _values;
        }
    }
}
