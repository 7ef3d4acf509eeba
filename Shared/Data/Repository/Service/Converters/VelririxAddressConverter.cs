/*
 * Maps address rows to Address models and back, and formats an address as a single line of text.
 * Reading a null row throws, while writing a null model returns null. UpdateFromItem copies the
 * same columns as ConvertItemToDb but into an existing row.
 */
using System;
using System.Text;
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
  public static class VelririxAddressConverter
  {
    public static Address ConvertDbToItem(ZADDRESS address)
    {
      if (address == null)
      {
        throw new ArgumentNullException("address");
      }
      // The arguments are positional. The ninth has no column counterpart and always receives
      // string.Empty.
      return new Address(address.ZCONTACT, address.Z3_CONTACT, address.ZCUSTOMOBJECT, address.ZLATITUDE, address.ZLONGITUDE, address.ZCITY, address.ZCOUNTRY, address.ZKEY, string.Empty, address.ZPOSTALCODE, address.ZSTATE, address.ZSTREET1, address.ZSTREET2, address.ZSTREET3);
    }

    public static ZADDRESS ConvertItemToDb(Address item)
    {
      if (item == null)
      {
        return null;
      }
      // The merged id is wrapped in int?, so Z3_CONTACT is never null on rows written here.
      return new ZADDRESS
      {
        ZCONTACT = item.GetParentId(),
        Z3_CONTACT = new int?(item.GetMergedId()),
        ZCUSTOMOBJECT = item.GetCustomObjectId(),
        ZLATITUDE = item.GetLatitude(),
        ZLONGITUDE = item.GetLongitude(),
        ZCITY = item.GetCity(),
        ZCOUNTRY = item.GetCountry(),
        ZKEY = item.GetKey(),
        ZPOSTALCODE = item.GetPostalCode(),
        ZSTATE = item.GetState(),
        ZSTREET1 = item.GetStreet1(),
        ZSTREET2 = item.GetStreet2(),
        ZSTREET3 = item.GetStreet3()
      };
    }

    /// <summary>
    /// Neither argument is null-checked; every mapped column is overwritten, including with nulls
    /// from the model.
    /// </summary>
    public static void UpdateFromItem(ZADDRESS current, Address item)
    {
      current.ZCONTACT = item.GetParentId();
      current.Z3_CONTACT = new int?(item.GetMergedId());
      current.ZCUSTOMOBJECT = item.GetCustomObjectId();
      current.ZLATITUDE = item.GetLatitude();
      current.ZLONGITUDE = item.GetLongitude();
      current.ZCITY = item.GetCity();
      current.ZCOUNTRY = item.GetCountry();
      current.ZKEY = item.GetKey();
      current.ZPOSTALCODE = item.GetPostalCode();
      current.ZSTATE = item.GetState();
      current.ZSTREET1 = item.GetStreet1();
      current.ZSTREET2 = item.GetStreet2();
      current.ZSTREET3 = item.GetStreet3();
    }

    /// <summary>
    /// Produces comma-separated fields ending with a period. For example, a missing third street
    /// line ends the text with "s3=null.", and a null city appears as "city=," because
    /// concatenating null adds nothing.
    /// </summary>
    public static string AsString(Address a)
    {
      var stringBuilder = new StringBuilder();
      stringBuilder.Append(a.GetParentId() + ",");
      stringBuilder.Append(string.Format("{0},", a.GetMergedId()));
      stringBuilder.Append(a.GetCustomObjectId() + ",");
      stringBuilder.Append((a.GetLatitude() != null) ? string.Format("lat={0},", a.GetLatitude(),new object[0]) : "lat=null,");
      stringBuilder.Append((a.GetLongitude() != null) ? string.Format("long={0},", a.GetLongitude(),new object[0]) : "long=null,");
      stringBuilder.Append("city=" + a.GetCity() + ",");
      stringBuilder.Append("country=" + a.GetCountry() + ",");
      stringBuilder.Append("key=" + a.GetKey() + ",");
      stringBuilder.Append("postalcode=" + a.GetPostalCode() + ",");
      stringBuilder.Append("state=" + a.GetState() + ",");
      stringBuilder.Append((a.GetStreet1() != null) ? string.Format("s1={0},", a.GetStreet1(),new object[0]) : "s1=null,");
      stringBuilder.Append((a.GetStreet2() != null) ? ("s2=" + a.GetStreet2() + ",") : "s2=null,");
      stringBuilder.Append((a.GetStreet3() != null) ? ("s3=" + a.GetStreet3() + ".") : "s3=null.");
      return stringBuilder.ToString();
    }
  }
}
