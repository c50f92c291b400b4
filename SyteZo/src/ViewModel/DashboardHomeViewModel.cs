/*
 * Builds a dashboard for the signed-in user that shows scheduled and visited counts, a daily
 * performance series and a store list, drawn as pie and column charts. The constructor calls
 * LoadCurrentUserData, which sets Acna and Cliente from the user's record. UpdateCommand checks
 * the date range, copies Acna and the dates into DatosProgramados and DatosVisitados, and starts a
 * BackgroundWorker. worker_DoWork queries the repository and fills those two models,
 * DatosRendimiento and Registros. worker_RunWorkerCompleted then either builds the charts or shows
 * an empty-data message. String properties holding "Visible" or "Collapsed" choose which of the
 * home, loading, result and message panels are shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Defaults;
using SyteZo.Models;
using SyteZo.Repositories;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using LiveCharts.Wpf;

namespace SyteZo.ViewModel
{
    public class DashboardHomeViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor; LoadCurrentUserData then edits its members in place
        /// rather than replacing it.
        /// </summary>
        private LoginAccountModel _currentUserAccount;
        /// <summary>
        /// Used only by LoadCurrentUserData, which looks the user up by the thread principal's
        /// name.
        /// </summary>
        private readonly ILoginRepository userRepository;
        /// <summary>
        /// Replaced with a fresh DashboardHomeRepository at the start of each background run.
        /// </summary>
        private IDashboardHomeRepository myRepository;

        /// <summary>
        /// Holds both the query inputs and the results for scheduled items: ExecuteUpdateCommand
        /// writes Acna and the date strings, worker_DoWork writes totals and percentages, and
        /// CreateChartProgramacion reads them.
        /// </summary>
        private DashboardHomeModel _datosProgramados;
        /// <summary>
        /// Plays the same role for visited items, except that its total is the sum of two queried
        /// counts rather than a query of its own.
        /// </summary>
        private DashboardHomeModel _datosVisitados;
        /// <summary>
        /// Bound to the view; worker_DoWork clears and refills this same instance on the UI
        /// dispatcher instead of assigning a new one.
        /// </summary>
        private ObservableCollection<StoreHomeModel> _registros;

        /// <summary>
        /// Set by worker_DoWork and read by CreateChartRendimiento once the worker completes; if a
        /// query throws before the assignment, it keeps the list from the previous run.
        /// </summary>
        private List<DashboardHomeModel> DatosRendimiento;

        /// <summary>
        /// Nullable so an empty date picker can be detected; ExecuteUpdateCommand refuses to run
        /// while the start date is null.
        /// </summary>
        private DateTime? _fechaDesde;
        private DateTime? _fechaHasta;
        /// <summary>
        /// Taken from the environment user's EntornoAcna; a value of zero or less keeps
        /// ExecuteUpdateCommand from starting a query.
        /// </summary>
        private int _acna;
        /// <summary>
        /// Taken from the environment user's EntornoCliente and used only to filter the store list.
        /// </summary>
        private int _cliente;
        /// <summary>
        /// These hold visibility names as strings, "Visible" or "Collapsed", and are switched
        /// together to show one panel at a time.
        /// </summary>
        private string _visibleHome;
        private string _visibleResult;
        private string _visibleLoading;
        private string _visibleMessage;
        private string _errorMessage;
        private string _messageState;
        private string _messageText;
        private string _messageImageEmpty;
        private string _messageImageError;

        /// <summary>
        /// Detail figures for the scheduled chart, copied from DatosProgramados by
        /// CreateChartProgramacion.
        /// </summary>
        private double _programacionNumero;
        private double _programacionImpedimentosNumero;
        private double _programacionImpedimentosPorcentage;
        private double _programacionEfectivosNumero;
        private double _programacionEfectivosPorcentage;
        private double _programacionPendientesNumero;
        private double _programacionPendientesPorcentage;

        /// <summary>
        /// Detail figures for the visited chart, copied from DatosVisitados by
        /// CreateChartProduccion; there is no pending figure for visits.
        /// </summary>
        private double _produccionNumero;
        private double _produccionEfectivosNumero;
        private double _produccionEfectivosPorcentage;
        private double _produccionImpedimentosNumero;
        private double _produccionImpedimentosPorcentage;

        /// <summary>
        /// New Grids are built on every successful run and handed to the view as finished visual
        /// content.
        /// </summary>
        private Grid _chartContainerProgramacion;
        private Grid _chartContainerProduccion;

        /// <summary>
        /// The series collection instance lives for the life of the view model and is cleared and
        /// refilled; the labels list is replaced on each run instead.
        /// </summary>
        private SeriesCollection _rendimientoSeriesCollection;
        private List<string> _rendimientoLabels;
        /// <summary>
        /// Formatted text of the average, for example "Rend. Prom.: 3.00".
        /// </summary>
        private string _rendimientoPromedioTotal;

        #endregion

        #region Properties
        /// <summary>
        /// LoadCurrentUserData changes members of the existing account rather than calling this
        /// setter.
        /// </summary>
        public LoginAccountModel CurrentUserAccount
        {
            get { return _currentUserAccount; }
            set { _currentUserAccount = value; OnPropertyChanged(nameof(CurrentUserAccount)); }
        }

        public DashboardHomeModel DatosProgramados
        {
            get { return _datosProgramados; }
            set { _datosProgramados = value; OnPropertyChanged(nameof(DatosProgramados)); }
        }

        public DashboardHomeModel DatosVisitados
        {
            get { return _datosVisitados; }
            set { _datosVisitados = value; OnPropertyChanged(nameof(DatosVisitados)); }
        }

        public ObservableCollection<StoreHomeModel> Registros
        {
            get => _registros;
            set { _registros = value; OnPropertyChanged(nameof(Registros)); }
        }

        public SeriesCollection RendimientoSeriesCollection
        {
            get => _rendimientoSeriesCollection;
            set { _rendimientoSeriesCollection = value; OnPropertyChanged(nameof(RendimientoSeriesCollection)); }
        }

        public List<string> RendimientoLabels
        {
            get => _rendimientoLabels;
            set { _rendimientoLabels = value; OnPropertyChanged(nameof(RendimientoLabels)); }
        }

        public string RendimientoPromedioTotal
        {
            get => _rendimientoPromedioTotal;
            set { _rendimientoPromedioTotal = value; OnPropertyChanged(nameof(RendimientoPromedioTotal)); }
        }

        public DateTime? FechaDesde
        {
            get { return _fechaDesde; }
            set { _fechaDesde = value; OnPropertyChanged(nameof(FechaDesde)); }
        }

        public DateTime? FechaHasta
        {
            get { return _fechaHasta; }
            set { _fechaHasta = value; OnPropertyChanged(nameof(FechaHasta)); }
        }

        /// <summary>
        /// Setting this does not start a query; only ExecuteUpdateCommand reads it.
        /// </summary>
        public int Acna
        {
            get { return _acna; }
            set { _acna = value; OnPropertyChanged(nameof(Acna)); }
        }

        public int Cliente
        {
            get { return _cliente; }
            set { _cliente = value; OnPropertyChanged(nameof(Cliente)); }
        }

        public string VisibleHome
        {
            get { return _visibleHome; }
            set { _visibleHome = value; OnPropertyChanged(nameof(VisibleHome)); }
        }

        public string VisibleResult
        {
            get { return _visibleResult; }
            set { _visibleResult = value; OnPropertyChanged(nameof(VisibleResult)); }
        }

        public string VisibleLoading
        {
            get { return _visibleLoading; }
            set { _visibleLoading = value; OnPropertyChanged(nameof(VisibleLoading)); }
        }

        public string VisibleMessage
        {
            get { return _visibleMessage; }
            set { _visibleMessage = value; OnPropertyChanged(nameof(VisibleMessage)); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); }
        }

        public string MessageState
        {
            get { return _messageState; }
            set { _messageState = value; OnPropertyChanged(nameof(MessageState)); }
        }

        public string MessageText
        {
            get { return _messageText; }
            set { _messageText = value; OnPropertyChanged(nameof(MessageText)); }
        }

        public string MessageImageEmpty
        {
            get { return _messageImageEmpty; }
            set { _messageImageEmpty = value; OnPropertyChanged(nameof(MessageImageEmpty)); }
        }

        public string MessageImageError
        {
            get { return _messageImageError; }
            set { _messageImageError = value; OnPropertyChanged(nameof(MessageImageError)); }
        }

        public double ProgramacionNumero
        {
            get { return _programacionNumero; }
            set { _programacionNumero = value; OnPropertyChanged(nameof(ProgramacionNumero)); }
        }

        public double ProgramacionImpedimentosNumero
        {
            get { return _programacionImpedimentosNumero; }
            set { _programacionImpedimentosNumero = value; OnPropertyChanged(nameof(ProgramacionImpedimentosNumero)); }
        }

        public double ProgramacionImpedimentosPorcentage
        {
            get { return _programacionImpedimentosPorcentage; }
            set { _programacionImpedimentosPorcentage = value; OnPropertyChanged(nameof(ProgramacionImpedimentosPorcentage)); }
        }

        public double ProgramacionEfectivosPorcentage
        {
            get { return _programacionEfectivosPorcentage; }
            set { _programacionEfectivosPorcentage = value; OnPropertyChanged(nameof(ProgramacionEfectivosPorcentage)); }
        }

        public double ProgramacionEfectivosNumero
        {
            get { return _programacionEfectivosNumero; }
            set { _programacionEfectivosNumero = value; OnPropertyChanged(nameof(ProgramacionEfectivosNumero)); }
        }

        public double ProgramacionPendientesPorcentage
        {
            get { return _programacionPendientesPorcentage; }
            set { _programacionPendientesPorcentage = value; OnPropertyChanged(nameof(ProgramacionPendientesPorcentage)); }
        }

        public double ProgramacionPendientesNumero
        {
            get { return _programacionPendientesNumero; }
            set { _programacionPendientesNumero = value; OnPropertyChanged(nameof(ProgramacionPendientesNumero)); }
        }

        public double ProduccionNumero
        {
            get { return _produccionNumero; }
            set { _produccionNumero = value; OnPropertyChanged(nameof(ProduccionNumero)); }
        }

        public double ProduccionEfectivosNumero
        {
            get { return _produccionEfectivosNumero; }
            set { _produccionEfectivosNumero = value; OnPropertyChanged(nameof(ProduccionEfectivosNumero)); }
        }

        public double ProduccionEfectivosPorcentage
        {
            get { return _produccionEfectivosPorcentage; }
            set { _produccionEfectivosPorcentage = value; OnPropertyChanged(nameof(ProduccionEfectivosPorcentage)); }
        }

        public double ProduccionImpedimentosNumero
        {
            get { return _produccionImpedimentosNumero; }
            set { _produccionImpedimentosNumero = value; OnPropertyChanged(nameof(ProduccionImpedimentosNumero)); }
        }

        public double ProduccionImpedimentosPorcentage
        {
            get { return _produccionImpedimentosPorcentage; }
            set { _produccionImpedimentosPorcentage = value; OnPropertyChanged(nameof(ProduccionImpedimentosPorcentage)); }
        }

        public Grid ChartContainerProgramacion
        {
            get { return _chartContainerProgramacion; }
            set { _chartContainerProgramacion = value; OnPropertyChanged(nameof(ChartContainerProgramacion)); }
        }

        public Grid ChartContainerProduccion
        {
            get { return _chartContainerProduccion; }
            set { _chartContainerProduccion = value; OnPropertyChanged(nameof(ChartContainerProduccion)); }
        }

        /// <summary>
        /// Bound to ExecuteUpdateCommand by the constructor; it is the only entry point that starts
        /// a data load.
        /// </summary>
        public ICommand UpdateCommand { get; }

        #endregion

        #region Worker
        /// <summary>
        /// A single worker is reused for every run, and its IsBusy flag stops a second run from
        /// starting while one is still going.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Scratch values used by worker_DoWork: operation holds the pending count and porcentage
        /// holds the percentage computed most recently.
        /// </summary>
        int operation = 0;
        double porcentage = 0;
        #endregion


        #region Constructor

        /// <summary>
        /// Creates the repositories before LoadCurrentUserData runs, because that method needs
        /// userRepository.
        /// </summary>
        public DashboardHomeViewModel()
        {
            userRepository = new LoginRepository();
            myRepository = new DashboardHomeRepository();

            //init objetos
            CurrentUserAccount = new LoginAccountModel();
            // These must exist before ExecuteUpdateCommand writes Acna and the dates into them.
            DatosProgramados = new DashboardHomeModel();
            DatosVisitados = new DashboardHomeModel();

            //init visibilidad
            VisibleHome = "Visible";
            // The view starts with only the home panel shown.
            VisibleLoading = "Collapsed";
            VisibleResult = "Collapsed";
            VisibleMessage = "Collapsed";
            MessageImageEmpty = "Collapsed";
            MessageImageError = "Collapsed";

            UpdateCommand = new ViewModelCommand(ExecuteUpdateCommand);

            Registros = new ObservableCollection<StoreHomeModel>();

            // Created empty so the chart has something to bind to before the first run.
            RendimientoSeriesCollection = new SeriesCollection();
            RendimientoLabels = new List<string>();

            // For an environment user this sets Acna and Cliente before any command runs.
            LoadCurrentUserData();
        }

        /// <summary>
        /// Reloads the user on every click so that Acna and Cliente match the current principal,
        /// then either reports an empty start date, starts the worker, or retries the user lookup.
        /// </summary>
        private void ExecuteUpdateCommand(object obj)
        {
            LoadCurrentUserData();

            // An empty start date only sets ErrorMessage; no query runs.
            if (FechaDesde == null)
            {
                ErrorMessage = "Campo de Fecha Desde está vacío";
            }
            else
            {
                // Normalizes both dates and writes them back to the bound properties; an empty end
                // date becomes the start date.
                validRangoFecha(FechaDesde, FechaHasta);
                if (Acna > 0)
                {
                    // A click while a previous run is still busy is ignored.
                    if (worker.IsBusy) return;
                    // By this point validRangoFecha has set FechaHasta, so both strings come from
                    // non-null dates, formatted with the current culture.
                    DatosProgramados.Acna = Acna;
                    DatosProgramados.FechaDesde = FechaDesde.ToString();
                    DatosProgramados.FechaHasta = FechaHasta.ToString();

                    DatosVisitados.Acna = Acna;
                    DatosVisitados.FechaDesde = FechaDesde.ToString();
                    DatosVisitados.FechaHasta = FechaHasta.ToString();

                    // Switches to the loading panel before the worker starts.
                    VisibleHome = "Collapsed";
                    VisibleLoading = "Visible";
                    VisibleResult = "Collapsed";
                    VisibleMessage = "Collapsed";

                    // Removing each handler before adding it keeps exactly one subscription per
                    // handler, even though the same worker is started again on every run.
                    worker.DoWork -= worker_DoWork;
                    worker.DoWork += worker_DoWork;
                    worker.RunWorkerCompleted -= worker_RunWorkerCompleted;
                    worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                    // DoWork runs on a thread-pool thread; because the worker is started from the
                    // UI thread, RunWorkerCompleted is raised back on that thread.
                    worker.RunWorkerAsync();
                }
                else
                {
                    // Reloads the user once more; if that produces a positive Acna the command
                    // runs again with the new value, otherwise nothing further happens.
                    LoadCurrentUserData();
                    if (Acna > 0)
                        ExecuteUpdateCommand(null);
                }
            }
        }

        /// <summary>
        /// Keeps the date within the current or previous year and, in the current year, no later
        /// than the current month. An impossible day falls back to today's day number, and anything
        /// that still fails becomes DateTime.MinValue. Example: with today in month 3 of year Y,
        /// the date Y-07-31 becomes Y-03-31.
        /// </summary>
        private DateTime validateFecha(DateTime _fecha)
        {
            #region Validate Fecha
            int anhoActual = DateTime.Today.Year;
            int mesActual = DateTime.Today.Month;
            int diaActual = DateTime.Today.Day;

            int anho = _fecha.Year;
            int mes = _fecha.Month;
            int dia = _fecha.Day;

            // A year outside the current year and the one before it is reset to the current year.
            if (anho <= 0) anho = anhoActual;
            if (anho > anhoActual || anho < (anhoActual - 1)) anho = anhoActual;
            if (mes <= 0) mes = mesActual;
            // Because && binds tighter than ||, a later month is pulled back only when the year is
            // the current one; dates in the previous year keep their month.
            if (mes > mesActual && anho == anhoActual || mes > 12) mes = mesActual;
            if (dia <= 0) dia = diaActual;

            // Uses the Gregorian leap-year rule, so February allows day 29 only in leap years.
            if (mes == 2)
            {
                if ((anho % 400 == 0) || (anho % 4 == 0 && anho % 100 != 0))
                {
                    if (dia > 29) dia = diaActual;
                }
                else
                {
                    if (dia > 28) dia = diaActual;
                }
            }

            // These checks matter when the month was changed above: day 31 moved into month 4 is
            // over 30, so it is replaced by today's day.
            if (mes == 1 || mes == 3 || mes == 5 || mes == 7 || mes == 8 || mes == 10 || mes == 12)
            {
                if (dia > 31) dia = diaActual;
            }
            if (mes == 4 || mes == 6 || mes == 9 || mes == 11)
            {
                if (dia > 30) dia = diaActual;
            }

            // Final guard on the result. If today is the 30th and the date ends up in February,
            // the replacement day 30 is still invalid, the constructor throws, and the result is
            // MinValue.
            _fecha = DateTime.MinValue;
            if (mes >= 1 && mes <= 12 && dia >= 1 && dia <= 31 && anho >= DateTime.Today.Year - 1 && anho <= DateTime.Today.Year)
            {
                try
                {
                    _fecha = new DateTime(anho, mes, dia);
                }
                catch (ArgumentOutOfRangeException)
                {
                    _fecha = DateTime.MinValue;
                }
            }
            else
            {
                _fecha = DateTime.MinValue;
            }
            #endregion

            return _fecha;
        }

        /// <summary>
        /// Does nothing when the start date is null. Otherwise it stores the normalized start date,
        /// then either the normalized end date or, when the end date is empty, a copy of the start
        /// date.
        /// </summary>
        private void validRangoFecha(DateTime? _fechaDesde, DateTime? _fechaHasta)
        {
            DateTime dFechaDesde = DateTime.Today;
            DateTime dFechaHasta = DateTime.Today;

            if (_fechaDesde != null)
            {
                // A date that cannot be normalized comes back as DateTime.MinValue and is written
                // back like any other value.
                _fechaDesde = validateFecha(_fechaDesde.Value);
                if (_fechaDesde != null)
                {
                    dFechaDesde = _fechaDesde.Value;
                    // Taking the date part drops the time of day. The setter also pushes the
                    // corrected value back to the view.
                    FechaDesde = dFechaDesde.Date;
                }
                else
                {
                    FechaDesde = null;
                    return;
                }

                // The end date is normalized by the same rules but independently, so it can end up
                // earlier than the start date.
                if (_fechaHasta != null)
                {
                    _fechaHasta = validateFecha(_fechaHasta.Value);
                    dFechaHasta = _fechaHasta.Value;
                    FechaHasta = dFechaHasta.Date;
                }
                else
                {
                    // An empty end date copies the start date, which gives a single-day range.
                    if (_fechaHasta == null)
                    {
                        dFechaHasta = dFechaDesde;
                        FechaHasta = dFechaDesde.Date;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on the worker thread and fills the models from the repository. A negative count is
        /// treated as no result and leaves the earlier model value in place. Example: a total of
        /// 200 with 150 effective and 30 impediments gives 75.00%, 15.00%, and 20 pending at
        /// 10.00%.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Each run uses a new repository instance.
                myRepository = new DashboardHomeRepository();
                //OBTENER DATOS PROGRAMADOS
                int programacionTotal = myRepository.GetByProgramacionTotal(DatosProgramados);
                // The total is the base for the other percentages, so its own percentage is fixed
                // at 100.
                if (programacionTotal >= 0)
                {
                    DatosProgramados.TotalNumero = programacionTotal;
                    DatosProgramados.TotalPorcentaje = 100;
                }

                int programacionEfectivos = myRepository.GetByProgramacionEfectivosTotal(DatosProgramados);
                if (programacionEfectivos >= 0)
                {
                    DatosProgramados.EfectivosTotalNumero = programacionEfectivos;
                    // The total > 0 check avoids dividing by zero, in which case the percentage is
                    // 0; the result is rounded to two decimals.
                    porcentage = programacionTotal > 0 ? ((double)programacionEfectivos / programacionTotal) * 100 : 0;
                    DatosProgramados.EfectivosTotalPorcentaje = Math.Round(porcentage, 2);
                }

                int programacionImpedimentos = myRepository.GetByProgramacionImpedimentosTotal(DatosProgramados);
                if (programacionImpedimentos >= 0)
                {
                    DatosProgramados.ImpedimentosTotalNumero = programacionImpedimentos;
                    porcentage = programacionTotal > 0 ? ((double)programacionImpedimentos / programacionTotal) * 100 : 0;
                    DatosProgramados.ImpedimentosTotalPorcentaje = Math.Round(porcentage, 2);
                }

                if (programacionTotal >= 0)
                {
                    // Pending is whatever is neither effective nor an impediment: 200 - 150 - 30 =
                    // 20.
                    operation = programacionTotal - programacionEfectivos - programacionImpedimentos;
                    DatosProgramados.PendientesTotalNumero = operation;
                    porcentage = programacionTotal > 0 ? ((double)operation / programacionTotal) * 100 : 0;
                    DatosProgramados.PendientesTotalPorcentaje = Math.Round(porcentage, 2);
                }

                //OBTENER DATOS VISITADOS
                int visitasEfectivos = myRepository.GetByVisitasEfectivosTotal(DatosVisitados);
                if (visitasEfectivos >= 0)
                {
                    DatosVisitados.EfectivosTotalNumero = visitasEfectivos;
                }

                int visitasImpedimentos = myRepository.GetByVisitasImpedimentosTotal(DatosVisitados);
                if (visitasImpedimentos >= 0)
                {
                    DatosVisitados.ImpedimentosTotalNumero = visitasImpedimentos;
                }

                // The visited total is not queried but is the sum of the two counts, so the
                // percentages are relative to it: 80 effective and 20 impediments give 80.00% and
                // 20.00%.
                int visitasTotal = visitasEfectivos + visitasImpedimentos;
                DatosVisitados.TotalNumero = visitasTotal;
                if (visitasTotal >= 0)
                {
                    porcentage = visitasTotal > 0 ? ((double)visitasEfectivos / visitasTotal) * 100 : 0;
                    DatosVisitados.EfectivosTotalPorcentaje = Math.Round(porcentage, 2);
                    porcentage = visitasTotal > 0 ? ((double)visitasImpedimentos / visitasTotal) * 100 : 0;
                    DatosVisitados.ImpedimentosTotalPorcentaje = Math.Round(porcentage, 2);
                }

                // Uses DatosProgramados as the filter, so the daily series covers the same Acna
                // and dates.
                DatosRendimiento = myRepository.GetRendimientoPromedioDiario(DatosProgramados);

                // The store list is filtered by Cliente, not by Acna or the dates.
                var datosObtenidos = myRepository.GetByAllStore(Cliente);
                if (datosObtenidos != null)
                {
                    // Registros is bound to the view, so it is changed on the UI dispatcher;
                    // Invoke blocks the worker until the refill is done.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Registros.Clear();
                        foreach (var item in datosObtenidos)
                        {
                            Registros.Add(item);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception is caught here, so the worker still finishes normally and
                // RunWorkerCompleted runs with whatever values were set before the failure.
                MessageBox.Show("no se pudo conectar a la bd para obtener los Datos. " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Runs on the UI thread once the query is done. Results and charts appear only when at
        /// least one scheduled item was found; the visited and performance data play no part in
        /// that choice.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            VisibleHome = "Collapsed";
            VisibleLoading = "Collapsed";

            if (DatosProgramados.TotalNumero > 0)
            {
                VisibleResult = "Visible";
                CreateChartProgramacion(DatosProgramados);
                CreateChartProduccion(DatosVisitados);
                CreateChartRendimiento(DatosRendimiento);
            }
            else
            {
                // The empty-data branch shows the message panel with the empty image.
                VisibleResult = "Collapsed";
                VisibleMessage = "Visible";
                MessageState = "Sin Datos!";
                MessageImageEmpty = "Visible";
                MessageText = "No se encontraron Datos para mostrar.";
            }
        }

        /// <summary>
        /// Builds a fresh Grid on every call, holding a donut chart (InnerRadius 80) with
        /// effective, impediment and pending slices and the total drawn over its centre, then
        /// copies the figures into the bound detail properties.
        /// </summary>
        private void CreateChartProgramacion(DashboardHomeModel parametros)
        {
            ChartContainerProgramacion = new Grid() { Margin = new Thickness(0, 38, 0, 38) };

            var chart = new PieChart()
            {
                LegendLocation = LegendLocation.None,
                InnerRadius = 80,
                Hoverable = false,
                Height = 150,
                DataTooltip = null
            };

            // Each slice is its own single-value series so that each can carry its own fill; the
            // first two colours match CreateChartProduccion.
            chart.Series = new SeriesCollection
            {
                new PieSeries()
                {
                    Values = new ChartValues<double>{ parametros.EfectivosTotalNumero },
                    StrokeThickness = 0,
                    Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6254f9"))
                },
                new PieSeries()
                {
                    Values = new ChartValues<double>{ parametros.ImpedimentosTotalNumero },
                    StrokeThickness = 0,
                    Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dfe931"))
                },
                new PieSeries()
                {
                    Values = new ChartValues<double>{parametros.PendientesTotalNumero },
                    StrokeThickness = 0,
                    Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9ca2b3"))
                }
            };

            // The total and its caption share the grid cell with the chart, and their margins push
            // one above the centre and the other below it.
            TextBlock total = new TextBlock
            {
                Text = parametros.TotalNumero.ToString(),
                FontSize = 36,
                FontWeight = FontWeights.SemiBold,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            };

            TextBlock totalText = new TextBlock
            {
                Text = "Total Programado",
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9ca2b3")),
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 45, 0, 0)
            };

            // Children added later draw on top, so the texts are added after the chart to appear
            // over the hole.
            ChartContainerProgramacion.Children.Add(chart);
            ChartContainerProgramacion.Children.Add(total);
            ChartContainerProgramacion.Children.Add(totalText);

            //==========================Pasar detalle de datos
            ProgramacionNumero = parametros.TotalNumero;

            ProgramacionEfectivosNumero = parametros.EfectivosTotalNumero;
            ProgramacionEfectivosPorcentage = parametros.EfectivosTotalPorcentaje;

            ProgramacionImpedimentosPorcentage = parametros.ImpedimentosTotalPorcentaje;
            ProgramacionImpedimentosNumero = parametros.ImpedimentosTotalNumero;

            ProgramacionPendientesNumero = parametros.PendientesTotalNumero;
            ProgramacionPendientesPorcentage = parametros.PendientesTotalPorcentaje;
            //==========================Fin de pasar detalle de datos
        }

        /// <summary>
        /// Uses the same layout as CreateChartProgramacion but with two slices, since visited items
        /// have no pending count; the centre shows the total summed in worker_DoWork.
        /// </summary>
        private void CreateChartProduccion(DashboardHomeModel parametros)
        {
            ChartContainerProduccion = new Grid() { Margin = new Thickness(0, 38, 0, 38) };

            var chart = new PieChart()
            {
                LegendLocation = LegendLocation.None,
                InnerRadius = 80,
                Hoverable = false,
                Height = 150,
                DataTooltip = null
            };

            chart.Series = new SeriesCollection
            {
                new PieSeries()
                {
                    Values = new ChartValues<double>{ parametros.EfectivosTotalNumero },
                    StrokeThickness = 0,
                    Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6254f9"))
                },
                new PieSeries()
                {
                    Values = new ChartValues<double>{ parametros.ImpedimentosTotalNumero },
                    StrokeThickness = 0,
                    Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dfe931"))
                }
            };

            TextBlock total = new TextBlock
            {
                Text = parametros.TotalNumero.ToString(),
                FontSize = 36,
                FontWeight = FontWeights.SemiBold,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            };

            TextBlock totalText = new TextBlock
            {
                Text = "Total Visitado",
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9ca2b3")),
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 45, 0, 0)
            };

            ChartContainerProduccion.Children.Add(chart);
            ChartContainerProduccion.Children.Add(total);
            ChartContainerProduccion.Children.Add(totalText);

            //==========================Pasar detalle de datos
            ProduccionNumero = parametros.TotalNumero;

            ProduccionEfectivosNumero = parametros.EfectivosTotalNumero;
            ProduccionEfectivosPorcentage = parametros.EfectivosTotalPorcentaje;

            ProduccionImpedimentosPorcentage = parametros.ImpedimentosTotalPorcentaje;
            ProduccionImpedimentosNumero = parametros.ImpedimentosTotalNumero;
            //==========================Fin de pasar detalle de datos
        }

        /// <summary>
        /// A null or empty list leaves the previous labels, series and average untouched. The average is
        /// an unweighted mean of the daily values: 2, 3 and 4 give "Rend. Prom.: 3.00". Labels use
        /// the current culture's month abbreviation.
        /// </summary>
        private void CreateChartRendimiento(List<DashboardHomeModel> datosRendimiento)
        {
            if (datosRendimiento != null && datosRendimiento.Any())
            {
                // Computed once over all rows before the bound properties are touched.
                double promedio = datosRendimiento.Average(d => d.RendimientoPromedio);

                // This method is called from RunWorkerCompleted on the UI thread, where Invoke
                // runs the delegate straight away.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A List does not report its own changes, so a new list is assigned to raise
                    // the property notification.
                    RendimientoLabels = datosRendimiento.Select(d => d.Fecha.ToString("dd-MMM")).ToList();

                    // The collection instance is kept and cleared, which leaves exactly one column
                    // series with one column per row, in list order.
                    RendimientoSeriesCollection.Clear();
                    RendimientoSeriesCollection.Add(new ColumnSeries
                    {
                        Title = "Rendimiento Promedio",
                        Values = new ChartValues<double>(datosRendimiento.Select(d => d.RendimientoPromedio))
                    });

                    RendimientoPromedioTotal = $"Rend. Prom.: {promedio:F2}";
                });
            }
        }

        /// <summary>
        /// Reads the thread principal's name and treats it as a number. Above 2000 it is looked up
        /// as a regular user; 2000 or less as an environment user, which also sets Acna and
        /// Cliente. For example "2500" takes the first lookup and "150" the second. A null or empty
        /// name only marks the account invalid.
        /// </summary>
        private void LoadCurrentUserData()
        {
            try
            {
                String currentUser = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                int maxNumberEntorno = 2000;

                if (currentUser == null || currentUser == String.Empty)
                {
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";

                    return;
                }

                //Realiza carga de datos del usuario
                try
                {
                    #region Busqueda de usuario

                    // A name that is not numeric makes int.Parse throw; the catch below then marks
                    // the account invalid.
                    if ((int.Parse(currentUser)) > maxNumberEntorno)
                    {
                        // Retrieve the user information from the database by its username.
                        var user = userRepository.GetByUsername(System.Threading.Thread.CurrentPrincipal.Identity.Name);
                        if (user != null)
                        {
                            this.CurrentUserAccount.UserId = user.Id;
                            this.CurrentUserAccount.Username = user.Username;
                            this.CurrentUserAccount.DisplayName = $"{user.Name} {user.Lastname}";

                            this.CurrentUserAccount.PermissionId = user.PermissionId;
                            this.CurrentUserAccount.Permission = user.Permission;

                            // The picture is cleared on every successful lookup.
                            this.CurrentUserAccount.ProfilePicture = null;
                        }
                        else
                        {
                            // When user is not found, defines an invalid account for the current session.
                            CurrentUserAccount.DisplayName = "Usuario no válido.";
                            CurrentUserAccount.Permission = "No autorizado.";
                        }
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error al obtener usuario: {ex.Message}");
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";
                }

                //Realiza carga de datos del usuario de entorno
                try
                {
                    #region Busqueda de usuario entorno

                    // This is the exact opposite of the earlier test, so a numeric name goes
                    // through only one of the two lookups.
                    if (!((int.Parse(currentUser)) > maxNumberEntorno))
                    {
                        // Retrieve the user information from the database by his username.
                        var user = userRepository.GetByUsernameEntorno(System.Threading.Thread.CurrentPrincipal.Identity.Name);
                        if (user != null)
                        {
                            this.CurrentUserAccount.UserId = user.Id;
                            this.CurrentUserAccount.Username = user.Username;
                            this.CurrentUserAccount.DisplayName = $"{user.Name} {user.Lastname}";

                            this.CurrentUserAccount.Permission = user.Permission;
                            this.CurrentUserAccount.PermissionId = user.PermissionId;

                            this.CurrentUserAccount.ProfilePicture = null;

                            //Datos de entorno.
                            this.CurrentUserAccount.EntornoAcna = user.EntornoId;
                            this.CurrentUserAccount.EntornoAnio = user.EntornoAnio;
                            this.CurrentUserAccount.EntornoAnioNombre = user.EntornoAnioNombre;
                            this.CurrentUserAccount.EntornoCliente = user.EntornoCliente;
                            this.CurrentUserAccount.EntornoClienteNombre = user.EntornoClienteNombre;

                            // Only this path sets Acna and Cliente; for a regular user they keep
                            // their earlier values, zero at first, which sends
                            // ExecuteUpdateCommand to its retry branch.
                            Acna = this.CurrentUserAccount.EntornoAcna;
                            Cliente = this.CurrentUserAccount.EntornoCliente;
                        }
                        else
                        {
                            // When the user is not found, defines an invalid account for the current session.
                            CurrentUserAccount.DisplayName = "Usuario no válido.";
                            CurrentUserAccount.Permission = "No autorizado.";
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error al obtener usuario de entorno: {ex.Message}");
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";
                }
            }
            catch (Exception ex)
            {
                // This outer catch handles failures while reading the principal itself; those are
                // only logged, and the account is left as it was.
                Console.WriteLine($"DashboardHomeViewModel: {ex.Message}");
            }
        }
    }
}
