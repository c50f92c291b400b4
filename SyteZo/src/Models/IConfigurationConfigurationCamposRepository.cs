/*
 * Declares the data-access contract for field configuration and export configuration records.
 * Fields are listed per Acna id, and export configuration is fetched, added and edited.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IConfigurationConfigurationCamposRepository
    {
        ObservableCollection<ConfigurationConfigurationCamposModel> GetByAll(int _idAcna);
        /// <summary>
        /// The format id is passed as a string, unlike the integer ids used elsewhere in this
        /// interface.
        /// </summary>
        ObservableCollection<ConfigurationConfigurationCamposModel> GetByConfiguracionExport(string _idFormato);
        ConfigurationConfigurationCamposModel GetByConfigExport(int _id);
        void AddConfiguracionExport(ConfigurationConfigurationCamposModel datos);
        void EditConfiguracionExport(ConfigurationConfigurationCamposModel datos);
        void AddConfigurationCampos(int _idAcna, int _idCampo, string _efectivo, string _noEfectivo);
        void Edit(ConfigurationConfigurationCamposModel datos);
    }
}
