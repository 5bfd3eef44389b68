/*
 * Declares a handler carrying dependency-property change arguments, and an interface exposing it.
 */
using System.Windows;

namespace RenlaNor.Objects
{
    public delegate void PropertyChangedHandler(object sender, DependencyPropertyChangedEventArgs e);

    public interface IPropertyChanged
    {
        event PropertyChangedHandler PropertyChanged; 
    }
}
