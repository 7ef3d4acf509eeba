/*
 * Defines a field of type SingleClickView that exposes a click command and calls back with itself
 * through OnSingleClick.
 */
using System;
using Shared.Metadata;
using ViewModel.Models.MetaData;

namespace ViewModel.Models.MetaData
{
    public class SingleClickViewField : Field
    {
        /// <summary>
        /// Only this constructor sets CmdClick.
        /// </summary>
        public SingleClickViewField() : base(EnumFieldType.SingleClickView, EnumFieldType.SingleClickView.ToString())
        {
            CmdClick = new RelayCommand(SingleClick);
        }

        /// <summary>
        /// This constructor leaves CmdClick null unless a subclass assigns it through the protected
        /// setter.
        /// </summary>
        protected SingleClickViewField(FieldInfo fieldInfo, LayoutElement layoutElement) : base(fieldInfo, layoutElement,
            true)
        {
        }

        public RelayCommand CmdClick { get; protected set; }

        public Action<Field> OnSingleClick;

        private void SingleClick(object param)
        {
            // Does nothing when no handler is attached.
            OnSingleClick?.Invoke(this);
        }
    }
}
