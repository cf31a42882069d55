using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// An object stored as one row; Id is its key, 0 until it is stored.
    /// </summary>
    public abstract class BusinessObject
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// An object that can be locked for a user. The lock state tells how the last attempt went:
    /// WasLocked when the lock is held by this user, WasAlreadyLockedBySelf when it was held before
    /// the attempt, and LockedBy names the holder when another user has it.
    /// </summary>
    public abstract class LockableObject : BusinessObject
    {
        public bool WasLocked { get; set; }

        public bool WasAlreadyLockedBySelf { get; set; }

        public string LockedBy { get; set; }
    }

    public class IdCollection : List<int>
    {
    }

    public class ItemIdCollection : List<int>
    {
    }

    public class IdentifierCollection : List<string>
    {
    }
}

namespace TrackIt.Core.BOM.Common
{
    public class BOMCollection<T> : Collection<T>
    {
    }

    public enum UserDefinedFieldType
    {
        TextField,
        DateField,
        MoneyField,
        NumberField
    }

    /// <summary>
    /// One user-defined field: text, a date, a money amount (double) or a number (int).
    /// </summary>
    public class MappedFieldHelper
    {
        public object Value { get; set; }
    }

    public class VendorInfo
    {
        public VendorInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class BaseAttachment
    {
        public BaseAttachment(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace TrackIt.Core.BOM.Administration
{
    public class UserInfo
    {
        public UserInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace TrackIt.Core.BOM.Location
{
    public class Address
    {
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }

        internal Address Copy()
        {
            return (Address)MemberwiseClone();
        }
    }

    public class PhoneNumber
    {
        public string Number { get; set; }

        internal PhoneNumber Copy()
        {
            return (PhoneNumber)MemberwiseClone();
        }
    }
}

namespace TrackIt.Core.BOM.Notification
{
    public class Message
    {
        public Message()
        {
            ToAddresses = new Dictionary<string, string>();
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// Address to display name.
        /// </summary>
        public IDictionary<string, string> ToAddresses { get; private set; }
    }
}
