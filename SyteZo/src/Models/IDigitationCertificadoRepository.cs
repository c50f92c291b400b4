/*
 * Declares the contract for DigitationCertificadoModel. It has a filtered listing, year and
 * inspector lists, and single lookups. It also has bool Validate and ValidateXxx checks, and
 * deletes at several scopes: one id, a whole anio string, and a parameterless bulk delete.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationCertificadoRepository
    {
        /// <summary>
        /// Takes a date string, client, year string, inspector, certificate-state filter and
        /// PermissionModel together; the dates and year arrive as strings.
        /// </summary>
        ObservableCollection<DigitationCertificadoModel> GetByAll(string _dataSearchDesde, int _cliente, string anio, int _inspector, int _filterEstadoCertificado, PermissionModel _permissions);
        ObservableCollection<DigitationCertificadoModel> GetByAnio(int _idUser);
        ObservableCollection<DigitationCertificadoModel> GetByInspector(int _idCliente);
        string GetAnio(int acna);
        bool Validate(DigitationCertificadoModel certificadoModel);
        void Add(DigitationCertificadoModel certificadoModel);
        bool ValidateCheckCertificado(int _id);
        DigitationCertificadoModel GetCertificadoProduccion(DigitationCertificadoModel datosRecibidos);
        DigitationCertificadoModel GetByCertificado(int _id);
        DigitationCertificadoModel GetByCertificadoAllDelete(DigitationCertificadoModel datosRecibidos);
        void Delete(int _id);
        /// <summary>
        /// Scoped by a year string, while DeleteAllCertificadosSinAlcance takes no argument at all.
        /// </summary>
        void DeleteAllCertificados(string anio);
        void DeleteAllCertificadosSinAlcance();
        /// <summary>
        /// Unlike Delete, these three deletes return bool, so callers can see a result for each.
        /// </summary>
        bool DeleteProduccion(int _id);
        bool DeleteMaterialRecuperado(int id);
        bool DeleteMaterialUtilizado(int id);
        bool ValidateMaterialUtilizado(int _id);
        bool ValidateMaterialRecuperado(int _id);
        bool SyncDoc(int _id);
    }
}
