using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RendaVel.ViewModels
{
	/// <summary>
	/// Valori del gauge a cui sono legati lancetta, scale e intestazione di UIGaugeControl
	/// </summary>
	public class GaugeViewModel : INotifyPropertyChanged
	{
		private double _value;
		private double _startValue;
		private double _endValue = 100;
		private double _interval = 10;
		private string _unitOfMeasurement;
		private bool _visibilityValue;

		public event PropertyChangedEventHandler PropertyChanged;

		public double Value { get { return _value; } set { _value = value; OnPropertyChanged(); OnPropertyChanged(nameof(Text)); } }

		public double StartValue { get { return _startValue; } set { _startValue = value; OnPropertyChanged(); } }

		public double EndValue { get { return _endValue; } set { _endValue = value; OnPropertyChanged(); } }

		public double Interval { get { return _interval; } set { _interval = value; OnPropertyChanged(); OnPropertyChanged(nameof(Interval2)); } }

		/// <summary>Intervallo delle tacche della scala di dettaglio: la metà di quello principale</summary>
		public double Interval2 => _interval / 2;

		public string UnitOfMeasurement { get { return _unitOfMeasurement; } set { _unitOfMeasurement = value; OnPropertyChanged(); OnPropertyChanged(nameof(Text)); } }

		public bool VisibilityValue { get { return _visibilityValue; } set { _visibilityValue = value; OnPropertyChanged(); OnPropertyChanged(nameof(Text)); } }

		/// <summary>Intestazione: il valore con la sua unità, o la sola unità</summary>
		public string Text => VisibilityValue ? Value + " " + UnitOfMeasurement : UnitOfMeasurement;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
