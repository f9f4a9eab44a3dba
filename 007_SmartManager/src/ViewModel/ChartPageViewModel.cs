/*
 * Holds the data shown on one chart page: an analytic id, its name, its result string and a
 * Model.Chart, each raising change notifications for binding.
 */
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Model = SmartManager.Model;

namespace SmartManager.ViewModel
{
    public class ChartPageViewModel : BaseViewModel
    {
		string _analyticId;
		string _name;
		string _analyticResult;
		Model.Chart _chart;


        /// <summary>
        /// Leaves all four values null.
        /// </summary>
        public ChartPageViewModel() { }

        public ChartPageViewModel(
            string analyticId,
            string name,
            string analyticResult,
            Model.Chart chart
        ) : this()
        {
			this.AnalyticId = analyticId;
			// Title and Name take the same value here, but later changes to Name do not update
			// Title.
			this.Name = this.Title = name;
			this.AnalyticResult = analyticResult;
			this.Chart = chart;
		}

        public string AnalyticId
        {
            get { return this._analyticId; }
            set { this.SetPropertyChanged(ref this._analyticId, value); }
        }
        public string Name
        {
            get { return this._name; }
            set { this.SetPropertyChanged(ref this._name, value); }
        }
        public string AnalyticResult
        {
            get { return this._analyticResult; }
            set { this.SetPropertyChanged(ref this._analyticResult, value); }
        }
        public Model.Chart Chart
        {
            get { return this._chart; }
            set { this.SetPropertyChanged(ref this._chart, value); }
        }
    }
}
