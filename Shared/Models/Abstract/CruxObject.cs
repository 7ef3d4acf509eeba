/*
 * Base for records whose fields live in pluggable components: a read or write first checks a few
 * reserved keys backed by properties, then asks each registered component in order until one
 * claims the key. Typed properties such as RemoteId, PushToSourceIds, Emails, Phones and Addresses
 * are views over those component fields, with a merged component's children taking precedence for
 * the contact lists. SetupAssociations must run before writes start triggering UpdateAssociations.
 * Derived types supply the metadata type, association handling, cloning and saving.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models.Abstract.Components;
using Shared.Models.Concrete;
using NorvoRo;

namespace Shared.Models.Abstract
{
  public class CruxObject : IVelririxObject
  {
    /// <summary>
    /// Registered components in lookup order; the first one that claims a key serves every read and
    /// write for it.
    /// </summary>
    protected ComponentContainer Components;
    /// <summary>
    /// Factory for database contexts, only stored here for derived types.
    /// </summary>
    protected Func<IContentDbContext> ContextGenerator;
    /// <summary>
    /// Off until SetupAssociations runs; while on, each component write that is accepted calls
    /// UpdateAssociations with the same key, value and type.
    /// </summary>
    protected bool _updateAssociations;

    public CruxObject(
      Func<IContentDbContext> contextGenerator)
    {
      this.ContextGenerator = contextGenerator;
      this.Components = new ComponentContainer();
    }

    public bool IsNew { get; protected set; }

    public string Id { get; set; }

    public int Version { get; set; }

    public int Source { get; set; }

    public string SyncErrorCode { get; set; }

    public string SyncErrorMessage { get; set; }

    public string[] SyncErrorFields { get; set; }

    public string SyncStatus { get; set; }

    /// <summary>
    /// Kept as JSON array text in the component field "_meta::push_to_source_ids"; a missing or
    /// empty field reads as null, and setting null writes null.
    /// </summary>
    public int[] PushToSourceIds
    {
      get
      {
        string value = GetString("_meta::push_to_source_ids");

        return string.IsNullOrEmpty(value)
          ? null
          : JArray.Parse(value).ToObject<int[]>();
      }
      set
      {
        SetString("_meta::push_to_source_ids",
          value == null ? null : JArray.FromObject(value));
      }
    }

    public bool IsTombstoned { get; set; }

    public bool NeedsSync { get; protected set; }

    public bool IsHidden
    {
      // True only when a component returns the boolean true; a missing field, null or any other
      // value reads as false.
      get => GetValue("is_hidden", "boolean") is bool b && b;
      set => SetValue("is_hidden", value, "boolean");
    }

    /// <summary>
    /// Maps to the component field "Id", separate from the Id property; the reserved key
    /// "remote_id" in GetValue and SetValue also goes through here.
    /// </summary>
    public string RemoteId
    {
      get => GetString("Id");
      set => SetString("Id", value);
    }

    public string Division
    {
      get => GetString("Division__s");
      set => SetString("Division__s", value);
    }

    public AmoEmail[] Emails
    {
      // A registered MergedComponent takes precedence and its children's emails are flattened into
      // one array; otherwise the EmailComponent's array, or null when neither is registered.
      get => Components.GetComponent<MergedComponent>() is MergedComponent component
        ? component.Children.SelectMany(x => x.Emails).ToArray()
        : Components.GetComponent<EmailComponent>() is EmailComponent ec
          ? ec.Emails
          : null;

      set
      {
        // Writes only to an EmailComponent, never to merged children, but always sets the HasEmail
        // flag, which is false for null or an empty array.
        if (Components.GetComponent<EmailComponent>() is EmailComponent ec)
        {
          ec.Emails = value;
        }

        SetValue("HasEmail", value?.Any() ?? false, "boolean");
      }
    }

    public AmoPhone[] Phones
    {
      // Same precedence as Emails; the setter writes only to a PhonesComponent and sets no flag.
      get => Components.GetComponent<MergedComponent>() is MergedComponent component
        ? component.Children.SelectMany(x => x.Phones).ToArray()
        : Components.GetComponent<PhonesComponent>() is PhonesComponent pc
          ? pc.Phones
          : null;

      set
      {
        if (Components.GetComponent<PhonesComponent>() is PhonesComponent pc)
        {
          pc.Phones = value;
        }
      }
    }

    public AmoAddress[] Addresses
    {
      // Same precedence as Emails, with CustomAddressComponent as a last fallback; there is no
      // setter.
      get => Components.GetComponent<MergedComponent>() is MergedComponent component
        ? component.Children.SelectMany(x => x.Addresses).ToArray()
        : Components.GetComponent<AddressComponent>() is AddressComponent ac
          ? ac.Addresses
          : Components.GetComponent<CustomAddressComponent>() is CustomAddressComponent cac
            ? cac.Addresses
            : null;
    }

    public string ModelType { get => GetAppMetadataType(); }

    public override string ToString()
    {
      AmoReference @ref = ToAmoReference();

      return $"[ {@ref.Type} : {@ref.Identifier} ]";
    }

    public object GetValue(string key)
    {
      return GetValue(key, null);
    }

    /// <summary>
    /// The reserved keys id, version, source_id and remote_id are served from properties; any other
    /// key goes to each component in order, and the first whose GetValue returns true supplies the
    /// result, even a null one. Null when no component claims the key.
    /// </summary>
    public object GetValue(string key, string dataType)
    {
      switch (key)
      {
        case "id":
          return Id;
        case "version":
          return Version;
        case "source_id":
          return Source;
        case "remote_id":
          return RemoteId;
      }

      foreach (Lazy<ICruxComponent> item in Components.Items)
      {
        if (item.Value.GetValue(key, dataType, out object o))
        {
          return o;
        }
      }

      return null;
    }

    public void SetValue(string key, object value)
    {
      SetValue(key, value, null);
    }

    /// <summary>
    /// Reserved keys are written to properties and skip the components; version and source_id need
    /// a boxed int, since unboxing another numeric type throws. push_to_source_id is reserved only
    /// for int values, and other values fall through to the components. The loop stops at the first
    /// component that accepts the write, and only then does the association hook run.
    /// </summary>
    public void SetValue(string key, object value, string dataType)
    {
      switch (key)
      {
        case "id":
          Id = value?.ToString();
          return;
        case "version":
          Version = (int)value;
          return;
        case "source_id":
          Source = (int)value;
          return;
        case "push_to_source_id" when value is int pushToSourceId:
          AddPushToSourceId(pushToSourceId);
          return;
        case "remote_id":
          RemoteId = value?.ToString();
          return;
      }

      foreach (Lazy<ICruxComponent> item in Components.Items)
      {
        if (item.Value.SetValue(key, value, dataType))
        {
          if (_updateAssociations)
          {
            UpdateAssociations(key, value, dataType);
          }

          break;
        }
      }
    }

    /// <summary>
    /// Appends without duplicates: a current [3] plus 5 gives [3, 5], while adding 3 again leaves
    /// the field untouched.
    /// </summary>
    private void AddPushToSourceId(int sourceId)
    {
      int[] currentPushToSourceIds = PushToSourceIds;

      if (currentPushToSourceIds == null)
      {
        PushToSourceIds = new[] { sourceId };
      }
      else
      {
        if (currentPushToSourceIds.Contains(sourceId))
        {
          return;
        }

        List<int> pushToSourceIds = currentPushToSourceIds.ToList();

        pushToSourceIds.Add(sourceId);

        PushToSourceIds = pushToSourceIds.ToArray();
      }
    }

    public Action<HashSet<string>> OnAssociationsUpdated { get; set; }

    /// <summary>
    /// The base only switches on the hook in SetValue; the record type is not used here.
    /// </summary>
    public virtual void SetupAssociations(RecordType recordType)
    {
      _updateAssociations = true;
    }

    public virtual void UpdateAssociations(string key, object value, string dataType) { }

    /// <summary>
    /// The base always throws, so only types that override this can be cloned.
    /// </summary>
    public virtual async Task<CruxObject> Clone()
    {
      throw new InvalidOperationException();
    }

    /// <summary>
    /// Writes the creating user's remote id, a reference to that user and the time, each through
    /// the components; StampModification does the same for the last-modified fields.
    /// </summary>
    public void StampCreation(DateTime time, CxUser user)
    {
      SetString(SharedConstants.FIELD_CREATED_BY_ID, user.RemoteId);
      SetValue(SharedConstants.FIELD_CREATED_BY_VELRIRIX, user.ToAmoReference(), "reference");
      SetValue(SharedConstants.FIELD_CREATED_DATE, time, "date");
    }

    public void StampModification(DateTime time, CxUser user)
    {
      SetString(SharedConstants.FIELD_LAST_MODIFIED_BY_ID, user.RemoteId);
      SetValue(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX, user.ToAmoReference(), "reference");
      SetValue(SharedConstants.FIELD_LAST_MODIFIED_DATE, time, "date");
    }

    public AmoReference ToAmoReference()
    {
      return new AmoReference
      {
        Identifier = Id,
        Type = GetAppMetadataType()
      };
    }

    /// <summary>
    /// RemoteId is set first because Id is built from it: Id is the Base64 of the ASCII text
    /// "source:remoteId", so source 7 encodes "7:" followed by the new GUID. RemoteId is read back
    /// through the components, so the GUID ends up in Id only when a component stores the "Id"
    /// field.
    /// </summary>
    public void CreateId(int source)
    {
      RemoteId = Guid.NewGuid().ToString();
      Id = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"{source}:{RemoteId}"));
      Source = source;
      IsNew = true;
    }

    public virtual async Task Save(bool needsSync) { }

    /// <summary>
    /// Base envelope with empty data; the metadata type comes from GetSyncMetadataType, which
    /// defaults to GetAppMetadataType.
    /// </summary>
    public virtual JObject ToJson() => new JObject {
      ["id"] = Id,
      ["remote_id"] = RemoteId,
      ["version"] = Version,
      ["source_id"] = Source,
      ["data"] = new JObject(),
      ["metadata"] = new JObject {
        ["type"] = GetSyncMetadataType()
      }
    };

    public virtual string Display => null;

    public virtual string GetAppMetadataType()
    {
      return null;
    }

    public virtual string GetSyncMetadataType()
    {
      return GetAppMetadataType();
    }

    protected ICruxComponent GetComponent<T>()
    {
      return Components.GetComponent<T>();
    }

    /// <summary>
    /// Any stored value is turned into text with ToString, so values that are not strings come back
    /// in their string form.
    /// </summary>
    protected string GetString(string key)
    {
      return GetValue(key, "string")?.ToString();
    }

    protected void SetString(string key, object value)
    {
      SetValue(key, value, "string");
    }

    /// <summary>
    /// Text that, lower-cased, holds one of DataUtils.HtmlTags, or that starts with a quote, is
    /// de-quoted and re-encoded as a JSON string with HTML escaping, then parsed, so "&lt;br&gt;Hi"
    /// gives a string token; anything else is parsed as JSON as it stands, so "42" becomes a number
    /// and unquoted plain text fails to parse.
    /// </summary>
    protected JToken ToJsonField(string fieldValue)
    {
      var fieldLower = fieldValue.ToLowerInvariant();
      var isHtml = DataUtils.HtmlTags.Any(x => fieldLower.Contains(x));

      if (isHtml || fieldValue.StartsWith("\""))
      {
        var serializerSettings = new Newtonsoft.Json.JsonSerializerSettings { StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml };
        return JToken.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(DataUtils.DeQuote(fieldValue), serializerSettings));
      }
      else
      {
        return JToken.Parse(fieldValue);
      }
    }

    /// <summary>
    /// Null for null or empty input; without a '[' the text is split on commas with empty parts
    /// dropped, so "a,,b" gives [a, b]; otherwise it is parsed as a JSON array.
    /// </summary>
    protected static string[] ParseSyncErrorFields(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return null;
      }

      return value.IndexOf('[') == -1
        ? value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
        : JArray.Parse(value).ToObject<string[]>();
    }
  }
}
