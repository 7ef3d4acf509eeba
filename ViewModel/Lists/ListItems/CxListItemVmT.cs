/*
 * Base for list rows backed by a CruxObject. It stores the object and a reference to it, and
 * builds a select command that can toggle selection before reporting the reference. Its helpers
 * turn field keys into display strings using the type's metadata. A dotted key is followed through
 * references loaded by the loader, and each followed identifier is recorded in Related. Update
 * re-runs RefreshProperties only when Refreshed is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Shared.Metadata;
using Shared.Models.Abstract;
using System.Threading.Tasks;
using Shared;
using Shared.Models.Concrete;

namespace ViewModel.Lists.ListItems
{
    /// <inheritdoc />
    public abstract class CxListItemVm<TAmo> : CxListItemVm where TAmo : CruxObject
    {
        /// <summary>
        /// Keys are tried in order. With maxFields of 1 or less, the first non-empty value is
        /// returned. Otherwise up to maxFields values are collected and joined with ", "; for
        /// example, {"Company","Title"} with maxFields 2 and both set gives "Acme, Manager". A null
        /// or empty key array returns null.
        /// </summary>
        protected async Task<string> First(string[] keys, int maxFields = 1)
        {
            if (keys == null || keys.Length == 0)
            {
                return null;
            }
            List<string> values = maxFields > 1 ? new List<string>() : null;
            foreach (string key in keys)
            {
                string r = await Resolve(Amo, key);
                if (!string.IsNullOrEmpty(r))
                {
                    if (maxFields <= 1)
                    {
                        return r;
                    }
                    values.Add(r);
                    if (values.Count >= maxFields)
                    {
                        return string.Join(", ", values);
                    }
                }
            }
            // Returns null when nothing was found. When fewer values than maxFields were found,
            // whatever was collected is returned.
            if (maxFields <= 1 || values.Count == 0)
            {
                return null;
            }
            return values.Count == 1 ? values[0] : string.Join(", ", values);
        }

        /// <summary>
        /// For a key without a dot: when the metadata has a field named key plus "_velririx", the
        /// key is treated as a reference and the loaded object's Display is returned. Otherwise a
        /// known field is formatted by its DataType, and an unknown key gives null. A dotted key is
        /// split at the first dot only, so "AccountId.Name" loads AccountId and resolves "Name" on
        /// it, and recursion handles longer paths.
        /// </summary>
        protected async Task<string> Resolve(CruxObject amo, string key)
        {
            MetadataObject meta = MetadataProvider(amo.GetAppMetadataType());
            if (!key.Contains("."))
            {
                if (meta.Fields.TryGetValue($"{key}_velririx", out FieldInfo velririxField))
                {
                    return (await ResolveAmo(amo, key))?.Display;
                }
                return meta.Fields.TryGetValue(key, out FieldInfo field) ? ResolveValue(amo, key, field.DataType) : null;
            }
            string[] split = key.Split(new[] {'.'}, 2);
            CruxObject child = await ResolveAmo(amo, split[0]);
            return child == null ? null : await Resolve(child, split[1]);
        }

        protected string ResolveValue(CruxObject amo, string key, string dataType)
        {
            // A null value or an empty string gives null. The casts below expect the stored value
            // to match dataType: currency uses US "C2" (1234.5 gives "$1,234.50"), datetime uses
            // the current culture's "g" pattern, and everything else uses ToString.
            object v = amo.GetValue(key, dataType);
            if (v == null || string.IsNullOrEmpty(v.ToString()))
            {
                return null;
            }
            switch (dataType)
            {
                case "currency":
                    return ((decimal)v).ToString("C2", new CultureInfo("en-US"));
                case "date":
                    return GetFriendlyDateString((DateTime)v, true);
                case "datetime":
                    return ((DateTime)v).ToString("g");
                default:
                    return v.ToString();
            }
        }

        protected async Task<CruxObject> ResolveAmo(CruxObject amo, string key)
        {
            // A value that is not an AmoReference gives null. The identifier goes into Related
            // before the load, so it is recorded even if the load returns nothing.
            if (!(amo.GetValue(key, "reference") is AmoReference v))
            {
                return null;
            }
            Related.Add(v.Identifier);
            return await Loader(v);
        }

        protected CxListItemVm(TAmo amo, Func<string, MetadataObject> metadataProvider,
            Func<AmoReference, Task<CruxObject>> loader, Action<AmoReference> onSelected,
            bool isAutoSelect = false) : base(amo.Id, metadataProvider, loader)
        {
            Amo = amo;
            Reference = Amo.ToAmoReference();
            // Selection is toggled only in auto-select mode, but onSelected receives Reference on
            // every click.
            CmdSelect = new RelayCommand(e =>
            {
                if (isAutoSelect)
                {
                    IsSelected = !IsSelected;
                }
                onSelected?.Invoke(Reference);
            });
        }

        /// <inheritdoc />
        public async void Update()
        {
            // Refreshed is cleared before awaiting, so an Update call made while a refresh is
            // running returns early.
            if (!Refreshed)
            {
                return;
            }
            Refreshed = false;
            await RefreshProperties();
        }

        /// <summary>
        /// Gets the amo associated with this <see cref="CxListItemVm"/> (The display is based on this
        /// data).
        /// </summary>
        public TAmo Amo { get; protected set; }

        /// <summary>
        /// Gets an <see cref="AmoReference"/> to the amo associated with this <see cref="CxListItemVm"/>.
        /// </summary>
        public AmoReference Reference { get; }
    }
}
