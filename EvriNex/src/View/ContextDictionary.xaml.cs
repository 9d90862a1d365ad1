using System.Windows;

namespace EvriNex.View
{
    public partial class ContextDictionary : ResourceDictionary
    {
    }
}
