using System;
using System.Reflection;
using System.Xaml;

namespace Views.UserControls.AssistantChat
{
    /// <summary>
    /// The schema context that reads Markdig.Wpf's XAML: it names its styles' namespace "clr-namespace:Markdig.Wpf"
    /// without the assembly, which this context adds.
    /// </summary>
    internal class MyXamlSchemaContext : XamlSchemaContext
    {
        /// <summary>
        /// Maps Markdig.Wpf's namespace to the same namespace in the Markdig.Wpf assembly.
        /// </summary>
        public override bool TryGetCompatibleXamlNamespace(string xamlNamespace, out string compatibleNamespace)
        {
            if (xamlNamespace.Equals("clr-namespace:Markdig.Wpf", StringComparison.Ordinal))
            {
                compatibleNamespace = $"clr-namespace:Markdig.Wpf;assembly={Assembly.GetAssembly(typeof(Markdig.Wpf.Styles)).FullName}";
                return true;
            }

            return base.TryGetCompatibleXamlNamespace(xamlNamespace, out compatibleNamespace);
        }
    }
}
