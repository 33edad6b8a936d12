using System;

namespace Screens.Exchange.Annotations
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the property whose name it is given (a code
    /// analysis hint; it changes nothing at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
