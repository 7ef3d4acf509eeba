/*
 * Maps the byte and string codes that describe a chat message onto three enums: who sent it, its
 * delivery status and its content kind. Each converter switches on the exact value and returns
 * Invalid for anything it does not list, so none of them throws.
 */
using System;

namespace Shared.Assistant
{
    public static class MessageContext
    {
        public enum Origin
        {
            Invalid,
            Bot,
            User,
            External,
            Undefined
        }

        public enum Status
        {
            Invalid,
            Sending,
            Sent,
            Failed,
            Undefined
        }

        public enum Type
        {
            Invalid,
            File,
            Text,
            Undefined,

            /// <summary>
            /// Image is an alias with File's value 1, so the two compare equal and cannot be told
            /// apart after conversion.
            /// </summary>
            Image = File
        }

        /// <summary>
        /// Bytes 1 to 3 give the member whose numeric value equals the byte. 0 and 4 and above give
        /// Invalid, so Undefined is never produced here.
        /// </summary>
        public static Origin OriginFromByte(byte value)
        {
            switch (value)
            {
                case 1:
                    return Origin.Bot;
                case 2:
                    return Origin.User;
                case 3:
                    return Origin.External;
                default:
                    return Origin.Invalid;
            }
        }

        public static Status StatusFromByte(byte value)
        {
            switch (value)
            {
                case 1:
                    return Status.Sending;
                case 2:
                    return Status.Sent;
                case 3:
                    return Status.Failed;
                default:
                    return Status.Invalid;
            }
        }

        public static Type TypeFromByte(byte value)
        {
            switch (value)
            {
                case 1:
                    return Type.File;
                case 2:
                    return Type.Text;
                default:
                    return Type.Invalid;
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive: "text" gives Text, but "Text", "" or null fall to
        /// default and give Invalid.
        /// </summary>
        public static Type TypeFromString(string value)
        {
            switch (value)
            {
                case "file":
                    return Type.File;
                case "text":
                    return Type.Text;
                default:
                    return Type.Invalid;
            }
        }
    }
}
