/*
 * Contract for labelled objects that can find a list member by label.
 */
namespace Shared.Models.Model
{
    using System.Collections.Generic;

    public interface IChildObjectWithLabel
    {
        string GetLabel();

        IChildObjectWithLabel FindInListByLabel(List<IChildObjectWithLabel> list, string labelToFind);
    }
}
