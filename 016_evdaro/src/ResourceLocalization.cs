using System.Resources;
using System.Windows.Markup;
using evdaro.Wpf;
