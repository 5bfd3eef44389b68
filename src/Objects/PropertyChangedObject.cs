/*
 * Base dependency object that raises PropertyChanged for every dependency-property change after
 * the base handling; subclasses can override RaisePropertyChanged to alter or suppress forwarding.
 */
using System.Windows;
using System.ComponentModel;

namespace RenlaNor.Objects
{
	public class PropertyChangedObject : DependencyObject, IPropertyChanged
	{
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			RaisePropertyChanged(e);
		}
		protected virtual void RaisePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
	}
}
