/*
 * Carries dashboard totals as number and percentage pairs; nothing here ties a percentage to its
 * number, so the code that fills them must set both.
 */
using System;

namespace SyteZo.Models
{
    public class DashboardHomeModel
    {
        #region Models

        public int Fila { get; set; }
        public int Id { get; set; }
        public int Acna { get; set; }
        /// <summary>
        /// Fecha is a DateTime that defaults to DateTime.MinValue, while the range bounds below are
        /// plain strings with no enforced format.
        /// </summary>
        public DateTime Fecha { get; set; }
        public string FechaDesde { get; set; }
        public string FechaHasta { get; set; }
        public int TotalNumero { get; set; }
        public double TotalPorcentaje { get; set; }
        public int EfectivosTotalNumero { get; set; }
        public double EfectivosTotalPorcentaje { get; set; }
        public int ImpedimentosTotalNumero { get; set; }
        public double ImpedimentosTotalPorcentaje { get; set; }
        public int PendientesTotalNumero { get; set; }
        public double PendientesTotalPorcentaje { get; set; }
        public double RendimientoPromedio { get; set; }
        
        #endregion
    }
}
