/*
 * Holds one postal address that belongs to a parent record as a child-table row: text components,
 * optional coordinates, a key and a label, serialized opt-in through the JsonProperty names. The
 * parent id lives outside the JSON and is reached through GetParentId, GetParentRecordId and
 * GetAddressContactID alike, while key and label identify the row within a list and
 * GetEffectivePrimaryKeyValues pairs the parent id with the key. Formatting helpers render the
 * address as multi-line or comma-separated text, IsEmpty and CompletenessScore judge how much of
 * it is filled, and HashKey flattens it into a delimited string.
 */
using Newtonsoft.Json;
using Shared.Models.CoreModel;
using Shared.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Shared.Models.Model;

[JsonObject(MemberSerialization.OptIn)]
public class Address : IRecordInChildTable, IModelField, IParentIdInChildObject, IChildObjectWithLabel
{
    public const string CUSTOM_OBJECT = "CustomObject";
    public const string MERGED_CONTACT = "MergedContactId";

    public const string STREET = "Street";
    public const string STREET1 = "Street1";
    public const string STREET2 = "Street2";
    public const string STREET3 = "Street3";
    public const string CITY = "City";
    public const string STATE = "State";
    public const string POSTAL_CODE = "PostalCode";
    public const string COUNTRY = "Country";
    public const string LATITUDE = "Latitude";
    public const string LONGITUDE = "Longitude";

    public const string LABEL = "label";
    public const string KEY = "key";

    public const string PREFIX_MAILING = "Mailing";
    public const string PREFIX_OTHER = "Other";
    public const string PREFIX_SHIPPING = "Shipping";
    public const string PREFIX_BILLING = "Billing";
    public const string SUFFIX_ADDRESS = "Address";

    /// <summary>
    /// Lists the component property names, including both street aliases and the two coordinates.
    /// </summary>
    public static readonly string[] ADDRESS_COMPONENTS = { STREET, STREET1, STREET2, STREET3, CITY, STATE, COUNTRY, POSTAL_CODE, LATITUDE, LONGITUDE };

    /// <summary>
    /// Carries no JsonProperty, so under opt-in serialization it is neither written nor read; a
    /// copy made by Clone starts without it and must be given its parent id again.
    /// </summary>
    private string AddressContactID;

    [JsonProperty(CUSTOM_OBJECT)]
    private string CustomObjectItem;
    [JsonProperty(MERGED_CONTACT)]
    private int? MergedContactId;

    [JsonProperty(LATITUDE)]
    private double? Latitude;
    [JsonProperty(LONGITUDE)]
    private double? Longitude;

    [JsonProperty(CITY)]
    private string City;
    [JsonProperty(COUNTRY)]
    private string Country;
    [JsonProperty(KEY)]
    private string AddressKey;
    [JsonProperty(LABEL)]
    private string AddressLabel;
    [JsonProperty(POSTAL_CODE)]
    private string PostalCode;
    [JsonProperty(STATE)]
    private string State;
    [JsonProperty(STREET)]
    private string Street;
    [JsonProperty(STREET2)]
    private string Street2;
    [JsonProperty(STREET3)]
    private string Street3;

    /// <summary>
    /// Leaves CustomObjectItem and MergedContactId unset; the longer overload below fills them too.
    /// </summary>
    public Address(string addressContactId, double? latitude, double? longitude, string city, string country, string addressKey, string addressLabel, string postalCode, string state, string street1, string street2, string street3)
    {
        AddressContactID = addressContactId;
        Latitude = latitude;
        Longitude = longitude;
        City = city;
        Country = country;
        AddressKey = addressKey;
        AddressLabel = addressLabel;
        PostalCode = postalCode;
        State = state;
        Street1 = street1;
        Street2 = street2;
        Street3 = street3;
    }

    public Address(string addressContactId, int? mergedContact, string customObject, double? latitude, double? longitude, string city, string country, string addressKey, string addressLabel, string postalCode, string state, string street1, string street2, string street3)
    {
        AddressContactID = addressContactId;
        CustomObjectItem = customObject;
        MergedContactId = mergedContact;
        Latitude = latitude;
        Longitude = longitude;
        City = city;
        Country = country;
        AddressKey = addressKey;
        AddressLabel = addressLabel;
        PostalCode = postalCode;
        State = state;
        Street1 = street1;
        Street2 = street2;
        Street3 = street3;
    }

    /// <summary>
    /// Street1 is an alias of the Street field, so the JSON carries the same value under both
    /// "Street" and "Street1" and every Street1 read or write touches Street.
    /// </summary>
    [JsonProperty(STREET1)]
    private string Street1
    {
        get => Street;
        set => Street = value;
    }

    /// <summary>
    /// Returns the first list entry whose label matches ignoring case under the invariant culture;
    /// null for a blank label, a null or empty list, or no match. It reads only its arguments, not
    /// this address.
    /// </summary>
    public IChildObjectWithLabel FindInListByLabel(List<IChildObjectWithLabel> list, string labelToFind)
    {
        if (string.IsNullOrWhiteSpace(labelToFind))
        {
            return null;
        }
        if (list is null || !list.Any())
        {
            return null;
        }
        foreach (IChildObjectWithLabel address in list)
        {
            if (labelToFind.Equals(address.GetLabel(), StringComparison.InvariantCultureIgnoreCase))
            {
                return address;
            }
        }
        return null;
    }

    public string GetParentId()
    {
        return GetAddressContactID();
    }

    public void SetParentId(string value)
    {
        SetAddressContactID(value);
    }

    /// <summary>
    /// Deep-copies by serializing to JSON and back as T, so only the JsonProperty members travel
    /// and the parent id is not among them.
    /// </summary>
    public T Clone<T>() where T : IRecordInChildTable
    {
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this));
    }

    /// <summary>
    /// Does nothing unless item is an Address; copies the parent id along with the components, key
    /// and label, but not the custom object id or merged contact id.
    /// </summary>
    public void CopyFrom<T>(T item) where T : IRecordInChildTable
    {
        if (item is not Address o)
        {
            return;
        }
        AddressContactID = o.GetAddressContactID();
        Latitude = o.GetLatitude();
        Longitude = o.GetLongitude();
        City = o.GetCity();
        Country = o.Country;
        AddressKey = o.AddressKey;
        AddressLabel = o.GetAddressLabel();
        PostalCode = o.GetPostalCode();
        State = o.GetState();
        Street1 = o.GetStreet1();
        Street2 = o.GetStreet2();
        Street3 = o.GetStreet3();
    }

    /// <summary>
    /// Same lookup as FindInListByLabel but compares GetKey() ignoring case, and returns the
    /// matching entry as object, or null.
    /// </summary>
    public object FindInListByKey<T>(IList<T> list, string keyToFind) where T : IRecordInChildTable
    {
        if (!string.IsNullOrWhiteSpace(keyToFind))
        {
            if (list != null && list.Any())
            {
                foreach (T address in list)
                {
                    if (keyToFind.Equals(address.GetKey(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return address;
                    }
                }
            }
        }
        return null;
    }

    public IList<string> GetAdditionalKeyValues()
    {
        return new List<string>();
    }

    /// <summary>
    /// Yields the parent id, then this address's key, then any additional key values, which are
    /// none here; e.g. parent "P1" and key "home" give ["P1", "home"].
    /// </summary>
    public ImmutableList<string> GetEffectivePrimaryKeyValues<T>(IList<T> list, string parentRecordId) where T : IRecordInChildTable
    {
        List<string> primaryKeyValues = new() {parentRecordId, GetKey()};
        primaryKeyValues.AddRange(GetAdditionalKeyValues());
        return primaryKeyValues.ToImmutableList();
    }

    public string GetKey()
    {
        return AddressKey;
    }

    public string GetLabel()
    {
        return AddressLabel;
    }

    /// <summary>
    /// Only the street, city, state, postal code and country texts count; coordinates, key and
    /// label are ignored, so a geocoded address with no text is still empty.
    /// </summary>
    public bool IsEmpty()
    {
        return string.IsNullOrWhiteSpace(Street1) && string.IsNullOrWhiteSpace(Street2) && string.IsNullOrWhiteSpace(Street3) && string.IsNullOrWhiteSpace(City) && string.IsNullOrWhiteSpace(State) && string.IsNullOrWhiteSpace(PostalCode) && string.IsNullOrWhiteSpace(Country);
    }

    public string GetParentRecordId()
    {
        return AddressContactID;
    }

    public void SetParentRecordId(string value)
    {
        AddressContactID = value;
    }

    public int GetMergedId()
    {
        return 0;
    }

    public void SetMergedId(int mergedId)
    {

    }

    public string GetValue()
    {
        return GetSingleLineAddress();
    }

    public void SetValue(string value)
    {

    }

    /// <summary>
    /// Private parameterless constructor for Json.NET, which then fills the private JsonProperty
    /// fields.
    /// </summary>
    [JsonConstructor]
    private Address()
    {
    }

    /// <summary>
    /// Sets only the parent id; every component stays null.
    /// </summary>
    public Address(string value)
    {
        AddressContactID = value;
    }

    /// <summary>
    /// Each non-blank street line ends with a newline, then one locality line is built from city,
    /// state and postal code, and the country goes on its own line when a locality exists or
    /// directly after the streets otherwise; e.g. street "1 A St", city "Town", postal "123",
    /// country "XY" gives "1 A St\nTown 123\nXY".
    /// </summary>
    public string GetMultilineAddress()
    {
        string str = (!string.IsNullOrWhiteSpace(Street1) ? Street1.ToString() + "\n" : "") + (!string.IsNullOrWhiteSpace(Street2) ? Street2.ToString() + "\n" : "") + (!string.IsNullOrWhiteSpace(Street3) ? Street3.ToString() + "\n" : "");
        string str1 = string.Empty;
        // Branch order picks the richest combination first: "City, State Postal", then city and
        // state, state and postal, city and postal, then any single one alone.
        if (!string.IsNullOrWhiteSpace(City) && !string.IsNullOrWhiteSpace(State) && !string.IsNullOrWhiteSpace(PostalCode))
        {
            str1 = City + ", " + State + " " + PostalCode;
        }
        else if (!string.IsNullOrWhiteSpace(City) && !string.IsNullOrWhiteSpace(State))
        {
            str1 = City + ", " + State;
        }
        else if (!string.IsNullOrWhiteSpace(State) && !string.IsNullOrWhiteSpace(PostalCode))
        {
            str1 = State + " " + PostalCode;
        }
        else if (!string.IsNullOrWhiteSpace(City) && !string.IsNullOrWhiteSpace(PostalCode))
        {
            str1 = City + " " + PostalCode;
        }
        else if (!string.IsNullOrWhiteSpace(City))
        {
            str1 = City;
        }
        else if (!string.IsNullOrWhiteSpace(State))
        {
            str1 = State;
        }
        else if (!string.IsNullOrWhiteSpace(PostalCode))
        {
            str1 = PostalCode;
        }
        return str + str1 + (!string.IsNullOrWhiteSpace(str1) && !string.IsNullOrWhiteSpace(Country) ? "\n" + Country : (!string.IsNullOrWhiteSpace(Country) ? Country : ""));
    }

    public string GetAddressContactID()
    {
        return AddressContactID;
    }

    private void SetAddressContactID(string value)
    {
        AddressContactID = value;
    }

    public string GetCustomObjectId()
    {
        return CustomObjectItem;
    }

    public void SetCustomObjectId(string value)
    {
        CustomObjectItem = value;
    }

    public int? GetMergedContactId()
    {
        return MergedContactId;
    }

    public void SetMergedContactId(int value)
    {
        MergedContactId = value;
    }

    public double? GetLatitude()
    {
        return Latitude;
    }

    /// <summary>
    /// string.Format renders a null coordinate as an empty string and a value in the current
    /// culture.
    /// </summary>
    public string GetLatitudeAsString()
    {
        return string.Format("{0}", Latitude);
    }

    public void SetLatitude(float? value)
    {
        Latitude = value;
    }

    public double? GetLongitude()
    {
        return Longitude;
    }

    public string GetLongitudeAsString()
    {
        return string.Format("{0}", Longitude);
    }

    public void SetLongitude(float? value)
    {
        Longitude = value;
    }

    public string GetCity()
    {
        return City;
    }

    public void SetCity(string value)
    {
        City = value;
    }

    public string GetCountry()
    {
        return Country;
    }

    public void SetCountry(string value)
    {
        Country = value;
    }

    public void SetKey(string value)
    {
        AddressKey = value;
    }

    public string GetPostalCode()
    {
        return PostalCode;
    }

    public void SetPostalCode(string value)
    {
        PostalCode = value;
    }

    public string GetState()
    {
        return State;
    }

    public void SetState(string value)
    {
        State = value;
    }

    public string GetStreet1()
    {
        return Street1;
    }

    public void SetStreet1(string value)
    {
        Street1 = value;
    }

    public string GetStreet2()
    {
        return Street2;
    }

    public void SetStreet2(string value)
    {
        Street2 = value;
    }

    public string GetStreet3()
    {
        return Street3;
    }

    public void SetStreet3(string value)
    {
        Street3 = value;
    }

    public string GetAddressLabel()
    {
        return AddressLabel;
    }

    public void SetAddressLabel(string value)
    {
        AddressLabel = value;
    }

    /// <summary>
    /// Maps the listed field-name constants to their values; a name not listed returns null.
    /// </summary>
    public object GetFieldValue(string fieldName)
    {
        return fieldName switch
        {
            CUSTOM_OBJECT => GetCustomObjectId(),
            STREET1 => GetStreet1(),
            STREET2 => GetStreet2(),
            STREET3 => GetStreet3(),
            CITY => GetCity(),
            STATE => GetState(),
            COUNTRY => GetCountry(),
            POSTAL_CODE => GetPostalCode(),
            LATITUDE => GetLatitude(),
            LONGITUDE => GetLongitude(),
            KEY => GetKey(),
            LABEL => GetAddressLabel(),
            _ => null,
        };
    }

    public void SetAddressFields(string street1, string street2, string street3, string city, string state, string postalCode, string country)
    {
        SetStreet1(street1);
        SetStreet2(street2);
        SetStreet3(street3);
        SetCity(city);
        SetState(state);
        SetCountry(country);
        SetPostalCode(postalCode);
    }

    public string AsString()
    {
        return string.Format("ADDRESS: Latitude {0} Longitude: {1} Street1: {2} Street2: {3} Street3: {4} State: {5} City: {6} Country: {7} Postal: {8} Key {9} Label {10}", Latitude, Longitude, Street1, Street2, Street3, State, City, Country, PostalCode, AddressKey, AddressLabel);
    }

    /// <summary>
    /// True only when both coordinates are present; one alone does not count.
    /// </summary>
    public bool IsGeocoded()
    {
        return Latitude.HasValue && Longitude.HasValue;
    }

    /// <summary>
    /// Returns an empty string for an empty address, otherwise joins the non-blank components,
    /// trimmed, with ", " in the order street lines, city, state, postal code, country; street
    /// values are split on newlines so each line becomes its own part, e.g. city " Town ", state
    /// "ST", country "XY" give "Town, ST, XY".
    /// </summary>
    public string GetSingleLineAddress()
    {
        if (IsEmpty())
        {
            return string.Empty;
        }
        else
        {
            List<string> addressComponents = new List<string>();
            string str = string.IsNullOrWhiteSpace(GetStreet1()) ? string.Empty : GetStreet1() + "\n";
            string str1 = string.IsNullOrWhiteSpace(GetStreet2()) ? string.Empty : GetStreet2() + "\n";
            string str2 = string.IsNullOrWhiteSpace(GetStreet3()) ? string.Empty : GetStreet3();
            if (!string.IsNullOrWhiteSpace(str))
            {
                List<string> list = new List<string>();
                list.AddRange(str.Split(new char[] { '\n' }).ToList());
                list.AddRange(str1.Split(new char[] { '\n' }).ToList());
                list.AddRange(str2.Split(new char[] { '\n' }).ToList());
                foreach (string s in list)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        addressComponents.Add(s.Trim());
                    }
                }
            }
            str = GetCity();
            if (!string.IsNullOrWhiteSpace(str))
            {
                addressComponents.Add(str.Trim());
            }
            str = GetState();
            if (!string.IsNullOrWhiteSpace(str))
            {
                addressComponents.Add(str.Trim());
            }
            str = GetPostalCode();
            if (!string.IsNullOrWhiteSpace(str))
            {
                addressComponents.Add(str.Trim());
            }
            str = GetCountry();
            if (!string.IsNullOrWhiteSpace(str))
            {
                addressComponents.Add(str.Trim());
            }
            return string.Join(", ", addressComponents);
        }
    }

    /// <summary>
    /// Ranks how usable an address is: any street line adds 50, city with state 10, city alone 6,
    /// state alone 2, postal code 2 and country 1, so a fully filled address scores 63 and a
    /// city-only one 6.
    /// </summary>
    public int CompletenessScore()
    {
        int score = 0;
        if (!string.IsNullOrWhiteSpace(Street1) || !string.IsNullOrWhiteSpace(Street2) || !string.IsNullOrWhiteSpace(Street3))
        {
            score += 50;
        }
        if (!string.IsNullOrWhiteSpace(City) && !string.IsNullOrWhiteSpace(State))
        {
            score += 10;
        }
        else if (!string.IsNullOrWhiteSpace(City))
        {
            score += 6;
        }
        else if (!string.IsNullOrWhiteSpace(State))
        {
            score += 2;
        }
        if (!string.IsNullOrWhiteSpace(PostalCode))
        {
            score += 2;
        }
        if (!string.IsNullOrWhiteSpace(Country))
        {
            score++;
        }
        return score;
    }

    /// <summary>
    /// Flattens identifying parts into one delimited string: the key, or the label when the key is
    /// empty, or "_" when both are, then street 2, street 3, city, state, country, postal code,
    /// latitude and longitude, each segment ending in "::"; e.g. key "home" with nothing else gives
    /// "home::" followed by eight "_::" segments.
    /// </summary>
    private string HashKey()
    {
        StringBuilder address = new(string.Empty);
        if (!string.IsNullOrEmpty(AddressKey))
        {
            address.Append(AppendAddressHashValue(AddressKey));
        }
        else if (!string.IsNullOrEmpty(AddressLabel))
        {
            address.Append(AppendAddressHashValue(AddressLabel));
        }
        else
        {
            address.Append(AppendAddressHashValue(null));
        }
        address.Append(AppendAddressHashValue(Street2));
        address.Append(AppendAddressHashValue(Street3));
        address.Append(AppendAddressHashValue(City));
        address.Append(AppendAddressHashValue(State));
        address.Append(AppendAddressHashValue(Country));
        address.Append(AppendAddressHashValue(PostalCode));
        address.Append(AppendAddressHashValue(Latitude));
        address.Append(AppendAddressHashValue(Longitude));
        return address.ToString();
    }

    /// <summary>
    /// Null and empty strings become "_", doubles are written with the invariant culture so the
    /// text does not vary with locale, and a nullable coordinate with a value arrives boxed as
    /// double; any other type throws InvalidOperationException.
    /// </summary>
    private string AppendAddressHashValue(object key)
    {
        string keyValue = "_";
        if (key != null)
        {
            if (key is string keyAsString)
            {
                keyValue = string.IsNullOrEmpty(keyAsString) ? "_" : keyAsString;
            }
            else if (key is double keyAsDouble)
            {
                keyValue = ((double)keyAsDouble).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Address hashing only uses strings and double?, not {0}", key.GetType()));
            }
        }
        return keyValue + "::";
    }
}
