using LocalizedResources.Converter;
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace LocalizedResources.Extension
{
    /// <summary>
    /// markup extension that binds the flow direction to the selected language
    /// </summary>
    public class FlowDirectionExtension : MarkupExtension
    {
        /// <summary>
        /// binding flow direction object
        /// </summary>
        private readonly Binding flowDirectionBinding;

        /// <summary>
        /// default constructor
        /// </summary>
        public FlowDirectionExtension()
        {
            // Each use in markup gets its own Binding, but all of them share one source and one
            // converter.
            flowDirectionBinding = CreateBinding();
        }

        /// <summary>
        /// create flow director binding
        /// </summary>
        /// <returns>Binding object</returns>
        private static Binding CreateBinding()
        {
            // Binding to the shared CommonVM means every element using this extension updates
            // together when IsRightToLeft is raised after a language switch.
            var objectToAddFlowDirection = new Binding("IsRightToLeft")
            {
                Source = CommonVM.Instance,
                Converter = FlowDirectionConverter.Instance
            };
            return objectToAddFlowDirection;
        }

        /// <inheritdoc />
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Delegating to the Binding yields a live binding expression rather than a fixed
            // value, so the direction keeps following the selected language.
            return flowDirectionBinding.ProvideValue(serviceProvider);
        }
    }
}
