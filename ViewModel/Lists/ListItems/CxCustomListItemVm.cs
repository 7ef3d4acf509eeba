/*
 * A row for a custom object whose text comes from the object's configuration. Refresh takes the
 * content layout stored under the row's key, falling back to the "default" layout. It fills each
 * title, subtitle and detail slot from that layout's field lists through the base First helper.
 * Rows are grouped by the object's section.
 */
using System;
using System.Threading.Tasks;
using Shared;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Concrete;

namespace ViewModel.Lists.ListItems
{
    public class CxCustomListItemVm : CxListItemVm<CxCustomObject>
    {
        public const string DefaultKey = "default";

        private readonly string _key;
        /// <summary>
        /// This is the field cap for each slot. Only the left title can override it, through its
        /// own MaxFields setting.
        /// </summary>
        private const int MaxFields = 10;

        public CustomObjectConfig Config { get; }
        public IServiceInteractions ServiceInteractions { get; }

        public CxCustomListItemVm(CxCustomObject amo, CustomObjectConfig config, string key, IServiceInteractions serviceInteractions, Func<string, MetadataObject> metadataProvider, Func<AmoReference, Task<CruxObject>> loader, Action<AmoReference> onSelected, bool isAutoSelect = false) : base(amo, metadataProvider, loader, onSelected, isAutoSelect)
        {
            // A null key behaves the same as asking for the default layout.
            _key = key ?? DefaultKey;
            Config = config;
            ServiceInteractions = serviceInteractions;
            Group = amo.Section;
        }

        protected override async Task Refresh()
        {
            // If neither key is found, or the layout found is null, no slot is filled.
            if (Config.List.Content.TryGetValue(_key, out var content) ||
                Config.List.Content.TryGetValue(DefaultKey, out content))
            {
                if (content != null)
                {
                    Title.Left = await GetValue(content.LeftTitle?.Fields?.ToArray(), content.LeftTitle?.MaxFields ?? MaxFields);
                    Title.Right = await GetValue(content.RightTitle?.Fields?.ToArray(), MaxFields);
                    SubTitle.Left = await GetValue(content.LeftSubtitle?.Fields?.ToArray(), MaxFields);
                    SubTitle.Right =
                        await GetValue(content.RightSubtitle?.Fields?.ToArray(), MaxFields);
                    DetailRow =
                        await GetValue(content.Detail?.Fields?.ToArray(), MaxFields);
                }
            }
        }

        private async Task<string> GetValue(string[] keys, int maxFields = 1)
        {
            // A missing or empty field list gives null without calling First, leaving that slot
            // blank.
            if (keys == null || keys.Length == 0) return null;
            return await First(keys, maxFields);
        }
    }
}
