/*
 * Defines the component's error codes, each pairing a name with a message format. Their numbered
 * placeholders are filled from the params arguments given when an exception is raised. The file
 * also holds the exception types that carry these codes, the right named for deletion, and the
 * per-id outcome of a batch delete.
 */
using System;
using System.Collections.Generic;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Purchasing
{
    /// <summary>
    /// The codes are static readonly instances, and the public constructor lets other code define
    /// more with the same base.
    /// </summary>
    public class PurchasingErrorCode : ErrorCode
    {
        /// <summary>
        /// LockedPurchaseOrder takes one argument for {0}. The two NoMatchingProduct codes and
        /// CouldNotLockSoftwareTitle take two, and NoLicenseCountError takes none.
        /// </summary>
        public static readonly PurchasingErrorCode LockedPurchaseOrder =
            new PurchasingErrorCode("LockedPurchaseOrder", "The purchase order is locked by {0}.");
        public static readonly PurchasingErrorCode UnlockPurchaseOrder =
            new PurchasingErrorCode("UnlockPurchaseOrder", "Purchase order {0} could not be unlocked.");
        public static readonly PurchasingErrorCode ReceiveAllError =
            new PurchasingErrorCode("ReceiveAllError", "Not every item of purchase order {0} could be received.");
        public static readonly PurchasingErrorCode NoMatchingProductAssociatedWithLineItem =
            new PurchasingErrorCode("NoMatchingProductAssociatedWithLineItem", "No product relationship matches product {0} of type {1}.");
        public static readonly PurchasingErrorCode NoMatchingProductAssociatedWithTitle =
            new PurchasingErrorCode("NoMatchingProductAssociatedWithTitle", "Product {0} of type {1} has no software title to receive into.");
        public static readonly PurchasingErrorCode NoLicenseCountError =
            new PurchasingErrorCode("NoLicenseCountError", "The line item has no license count.");
        public static readonly PurchasingErrorCode CouldNotLockSoftwareTitle =
            new PurchasingErrorCode("CouldNotLockSoftwareTitle", "Software title {0} is locked by {1}.");

        public PurchasingErrorCode(string name, string messageFormat)
            : base(name, messageFormat)
        {
        }
    }

    /// <summary>
    /// Three constructors: wrap an inner exception alone, raise from a code with arguments, or both
    /// together.
    /// </summary>
    public class PurchasingException : BaseException
    {
        public PurchasingException(Exception innerException)
            : base(innerException)
        {
        }

        public PurchasingException(ErrorCode errorCode, params object[] arguments)
            : base(errorCode, arguments)
        {
        }

        public PurchasingException(Exception innerException, ErrorCode errorCode, params object[] arguments)
            : base(innerException, errorCode, arguments)
        {
        }
    }

    /// <summary>
    /// Its only constructor needs an inner exception as well as a code, so the cause of a failed
    /// receive stays attached.
    /// </summary>
    public class PurchaseOrderReceiveException : PurchasingException
    {
        public PurchaseOrderReceiveException(Exception innerException, ErrorCode errorCode, params object[] arguments)
            : base(innerException, errorCode, arguments)
        {
        }
    }

    /// <summary>
    /// Has no inner-exception constructor; it is raised from a code and its arguments alone.
    /// </summary>
    public class LineItemReceiveException : PurchasingException
    {
        public LineItemReceiveException(ErrorCode errorCode, params object[] arguments)
            : base(errorCode, arguments)
        {
        }
    }

    /// <summary>
    /// Like LineItemReceiveException, it is built from a code and arguments only.
    /// </summary>
    public class InvalidSoftwareTitleException : PurchasingException
    {
        public InvalidSoftwareTitleException(ErrorCode errorCode, params object[] arguments)
            : base(errorCode, arguments)
        {
        }
    }

    /// <summary>
    /// The rights that the component asserts.
    /// </summary>
    public static class PurchasingSecurableOperations
    {
        public const string DeletePurchaseOrder = "Purchasing.DeletePurchaseOrder";
    }

    public enum DeletePurchaseOrderFailureReason
    {
        /// <summary>
        /// None is the first member, so it has the value 0 and is the enum's default. A reason that
        /// is never set reads as None.
        /// </summary>
        None,
        ObjectNotFound,
        ObjectLockedByOtherUser
    }

    /// <summary>
    /// What became of each id given to DeletePurchaseOrders.
    /// </summary>
    public class DeletePurchaseOrdersOutcome : Dictionary<int, DeletePurchaseOrderFailureReason>
    {
    }
}
