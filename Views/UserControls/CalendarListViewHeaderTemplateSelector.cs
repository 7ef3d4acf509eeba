/*
 * Picks a group header template for the calendar list by looking at the first activity item in
 * each group. Task groups and event groups get the two templates that are set through the
 * properties. Items that are not groups, and groups whose first item is missing or is not an
 * activity item, fall back to the base selector.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ViewModel.Models.ActivityItems;

namespace Views.UserControls
{
    internal class CalendarListViewHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TasksGroupHeaderTemplate { get; set; }
        public DataTemplate EventsGroupHeaderTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is CollectionViewGroup itemGroup)
            {
                // Only the first item is read, so each group is treated as holding a single kind
                // of item; FirstOrDefault gives null for an empty group.
                IActivityItem itemGroupItem1 = itemGroup.Items.FirstOrDefault() as IActivityItem;

                if (itemGroupItem1 is not null)
                {
                    switch (itemGroupItem1.MetaDataTypeName)
                    {
                        case "Task":
                            return TasksGroupHeaderTemplate;
                        case "Event":
                            return EventsGroupHeaderTemplate;
                        // Any other type name throws, so a new kind of activity needs its own case
                        // and template here.
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
