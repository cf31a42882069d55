/*
 * Wraps an in-process purchasing component behind the Purchasing base type, forwarding each
 * purchase order, line item, search and software license call to an interceptor and adding
 * tracing, optional observer hooks and exception wrapping around it. OnInit must run first: it
 * stores the caller's credentials, obtains a PurchasingImpl through a creation strategy chosen
 * from configuration, wraps it in PurchasingSecure and gives that to a fresh interceptor as its
 * secure delegator. The creation strategy, implementation class name and instance information are
 * static, so every instance in the process shares them and one lock serialises their setup.
 * Dispose, the finalizer and OnDispose tear the interceptor down, after which the business methods
 * have nothing to forward to.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Location;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Credential;
using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.DAO;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Search;

using TrackIt.Business.Purchasing;
using TrackIt.Business.SoftwareLicensing;

using TrackIt.Core.Localization;

using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;

using Stopwatch = TrackIt.Utility.Common.Stopwatch;

namespace TrackIt.Business.Purchasing.PurchasingImpl
{
	/// <summary>
	/// DebuggerNonUserCode makes debuggers that honour Just My Code step over these wrappers
	/// instead of stopping inside them.
	/// </summary>
	[DebuggerNonUserCode]
public sealed class PurchasingLocal : Purchasing
{	
	#region Class members

	/// <summary>
	/// Shared by all instances; it serialises strategy setup, reinit, register, dispose and release
	/// across every wrapper in the process.
	/// </summary>
	private static object ObjectLock = new object();

	/// <summary>
	/// Set once, during the first strategy setup, from the deployment spec, and then used as the
	/// key for every CreationStrategy.GetInstance call.
	/// </summary>
	private static string ImplementationClassName;
	/// <summary>
	/// Built lazily by the first GetInstanceInformation call and then returned to every instance
	/// unchanged.
	/// </summary>
	private static InstanceInformation InstanceInfo;
	/// <summary>
	/// Created by reflection during the first GetImplementationInstance call; the flag below
	/// records that this setup has completed.
	/// </summary>
	private static IInstanceCreationStrategy CreationStrategy;
	private static bool IsCreationStrategyInitialized = false;
	/// <summary>
	/// These two flags are static, so a run of dispose or release failures across all instances
	/// logs one warning until a call succeeds and re-arms the flag.
	/// </summary>
	private static bool _logOnDisposeError = true;
	private static bool _logOnReleaseError = true;
	
	#endregion

	#region Instance Members
	
/// <summary>
/// Makes disposal run at most once per instance, whether it starts from Dispose() or the finalizer.
/// </summary>
private bool _disposed;
/// <summary>
/// Stored by OnInit and passed on to the interceptor, to the implementation and to OnReinit.
/// </summary>
private SecurityCredentials _credentials;
/// <summary>
/// Receives every business call; it is null until OnInit runs and is set back to null by OnDispose.
/// </summary>
private PurchasingInterceptor _interceptor;
/// <summary>
/// Optional; when it is null every Pre and Post hook is skipped, and OnDispose clears it.
/// </summary>
private AbstractPurchasingObserver _observer;
private string _implementationAssemblyVersion;

	#region Public Properties

	/// <summary>
	/// Setting null turns off the hooks for this wrapper only; the field is per instance.
	/// </summary>
	public override AbstractPurchasingObserver Observer
	{
		get { return _observer; }
		set { _observer = value; }
	}

	/// <summary>
	/// Always reports the local machine name and ignores assignments, since this wrapper runs in
	/// process.
	/// </summary>
	public override string Host
	{
		get { return Environment.MachineName; }
		set { /* nop */ }
	}

	/// <summary>
	/// Always -1 with the setter ignored, since a local component has no port.
	/// </summary>
	public override int Port
	{
		get { return (-1); }
		set { /* nop */ }
	}

	/// <summary>
	/// The first call fixes the values for the whole process, including ImplementationClassName as
	/// it stands at that moment and the version of the calling instance's assembly; the check and
	/// assignment are not under ObjectLock.
	/// </summary>
	public override InstanceInformation GetInstanceInformation()
	{
		if( InstanceInfo == null )
		{
			// Most fields are fixed placeholders; only the class name, the Local instance type and
			// the assembly version vary.
			InstanceInfo = new InstanceInformation (
				"N/A",
				"Purchasing",
				"Component", 
				"N/A",
				"localhost",
				"N/A",
				"N/A",
				ImplementationClassName,
				ComponentInstanceType.Local.ToString(),
				ImplementationAssemblyVersion
			);
		}

		return InstanceInfo;
	}
	
		/// <summary>
		/// Resolved through SystemUtility on first use and cached per instance, so the lookup runs
		/// at most once per wrapper.
		/// </summary>
		private string ImplementationAssemblyVersion
		{
			get
			{
				if( _implementationAssemblyVersion == null )
				{
					_implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString( this );
				}
				
				return _implementationAssemblyVersion;
			}
		}
	
	/// <summary>
	/// Does no setup; OnInit must be called before any business method, or _interceptor is still
	/// null.
	/// </summary>
	public PurchasingLocal ()
	{ 
	}
	
	/// <summary>
	/// The finalizer runs the same guarded cleanup as Dispose(), so an undisposed wrapper still
	/// releases its interceptor when collected.
	/// </summary>
	~PurchasingLocal()
	{
		Dispose( false );	
	}
	
	/// <summary>
	/// Each business method below has this shape: start a trace, run the observer's Pre hook,
	/// delegate to the interceptor, run the Post hook, end the trace and return the interceptor's
	/// result. Callers get either the original framework BaseException or a PurchasingException
	/// built from any other failure.
	/// </summary>
	public override int GetNextPurchaseOrderNumber( DBSession session)
	{
		int result; 
		try
		{
			// The stopwatch is ended only on the success path; if a hook or the interceptor
			// throws, no TraceOut is logged for this call.
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			// A Pre hook that throws stops the call before the interceptor runs.
			if( Observer != null )
			{
				Observer.PreGetNextPurchaseOrderNumber(session);
			}

			// Before OnInit or after OnDispose, _interceptor is null; the resulting
			// NullReferenceException is not a BaseException, so it is wrapped below.
			result = _interceptor.GetNextPurchaseOrderNumber(session);

			// The Post hook gets the original arguments, not the result, and is skipped whenever
			// the interceptor throws.
			if( Observer != null )
			{
				Observer.PostGetNextPurchaseOrderNumber(session);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			// Rethrowing with a bare throw keeps the exception type and stack trace, so framework
			// errors are not wrapped twice.
			throw;
		}
		catch(Exception e)
		{
			// Any other failure, including one raised by an observer hook, is wrapped in a
			// PurchasingException built from the caught exception.
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// The flag is forwarded unchanged to both hooks and the interceptor; the built order comes
	/// back from the interceptor.
	/// </summary>
	public override PurchaseOrder BuildPurchaseOrder( DBSession session, bool useMetadataDefaultValues )
	{
		PurchaseOrder result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreBuildPurchaseOrder( session, useMetadataDefaultValues );
			}

			result = _interceptor.BuildPurchaseOrder( session, useMetadataDefaultValues );

			if( Observer != null )
			{
				Observer.PostBuildPurchaseOrder( session, useMetadataDefaultValues );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// Returns the interceptor's bool unchanged; both hooks see the purchase order and the old
	/// number.
	/// </summary>
	public override bool SetPurchaseOrderNumber( DBSession session, PurchaseOrder lockedPurchaseOrder, string oldPurchaseOrderNumber )
	{
		bool result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreSetPurchaseOrderNumber( session, lockedPurchaseOrder, oldPurchaseOrderNumber );
			}

			result = _interceptor.SetPurchaseOrderNumber( session, lockedPurchaseOrder, oldPurchaseOrderNumber );

			if( Observer != null )
			{
				Observer.PostSetPurchaseOrderNumber( session, lockedPurchaseOrder, oldPurchaseOrderNumber );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// Takes no session; only the purchase order object reaches the hooks and the interceptor, and
	/// nothing is returned.
	/// </summary>
	public override void CalculateTotal( PurchaseOrder lockedPurchaseOrder)
	{
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreCalculateTotal( lockedPurchaseOrder);
			}

			_interceptor.CalculateTotal( lockedPurchaseOrder);

			if( Observer != null )
			{
				Observer.PostCalculateTotal( lockedPurchaseOrder);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}
	}

	/// <summary>
	/// This overload identifies the order by id, and the next takes the PurchaseOrder object
	/// itself; each reaches the matching interceptor and observer overload.
	/// </summary>
	public override void ReceiveAllItems( DBSession session, int purchaseOrderId)
	{
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreReceiveAllItems( session, purchaseOrderId);
			}

			_interceptor.ReceiveAllItems( session, purchaseOrderId);

			if( Observer != null )
			{
				Observer.PostReceiveAllItems( session, purchaseOrderId);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}
	}

	/// <summary>
	/// Object overload of ReceiveAllItems; the wrapping and hook order match the id overload.
	/// </summary>
	public override void ReceiveAllItems( DBSession session, PurchaseOrder lockedPurchaseOrder)
	{
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreReceiveAllItems( session, lockedPurchaseOrder);
			}

			_interceptor.ReceiveAllItems( session, lockedPurchaseOrder);

			if( Observer != null )
			{
				Observer.PostReceiveAllItems( session, lockedPurchaseOrder);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}
	}

	/// <summary>
	/// The count is not range-checked in this wrapper, so zero or negative values reach the hooks
	/// and the interceptor as given.
	/// </summary>
	public override void Receive( DBSession session, LineItem lineItem, int numberOfItemsReceived)
	{
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreReceive( session, lineItem, numberOfItemsReceived);
			}

			_interceptor.Receive( session, lineItem, numberOfItemsReceived);

			if( Observer != null )
			{
				Observer.PostReceive( session, lineItem, numberOfItemsReceived);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}
	}

	/// <summary>
	/// Returns the interceptor's answer as is; the Post hook runs only when that answer is produced
	/// without an exception.
	/// </summary>
	public override bool IsAssociatedWithTitle( DBSession session, LineItem lineItem)
	{
		bool result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreIsAssociatedWithTitle( session, lineItem);
			}

			result = _interceptor.IsAssociatedWithTitle( session, lineItem);

			if( Observer != null )
			{
				Observer.PostIsAssociatedWithTitle( session, lineItem);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}
	
	/// <summary>
	/// Returns the interceptor's IList unchanged; this wrapper does not inspect or copy it.
	/// </summary>
	public override IList FindAssociatedTitleIds( DBSession session, LineItem lineItem)
	{
		IList result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreFindAssociatedTitleIds( session, lineItem);
			}

			result = _interceptor.FindAssociatedTitleIds( session, lineItem);

			if( Observer != null )
			{
				Observer.PostFindAssociatedTitleIds( session, lineItem);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// Id overload: the copy count and line-item flag go through unchanged, and the ids of the
	/// copies come back as an IdCollection.
	/// </summary>
	public override IdCollection CopyPurchaseOrder( DBSession session, int purchaseOrderId, int numCopies, bool copyLineItems)
	{
		IdCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreCopyPurchaseOrder( session, purchaseOrderId, numCopies, copyLineItems);
			}

			result = _interceptor.CopyPurchaseOrder( session, purchaseOrderId, numCopies, copyLineItems);

			if( Observer != null )
			{
				Observer.PostCopyPurchaseOrder( session, purchaseOrderId, numCopies, copyLineItems);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// Object overload of CopyPurchaseOrder; it differs from the id overload only in which
	/// interceptor and observer overloads it reaches.
	/// </summary>
	public override IdCollection CopyPurchaseOrder( DBSession session, PurchaseOrder lockedPurchaseOrder, int numCopies, bool copyLineItems)
	{
		IdCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreCopyPurchaseOrder( session, lockedPurchaseOrder, numCopies, copyLineItems);
			}

			result = _interceptor.CopyPurchaseOrder( session, lockedPurchaseOrder, numCopies, copyLineItems);

			if( Observer != null )
			{
				Observer.PostCopyPurchaseOrder( session, lockedPurchaseOrder, numCopies, copyLineItems);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}
	
	/// <summary>
	/// Builds message content from the given order through the interceptor; the hooks see the same
	/// session and order.
	/// </summary>
	public override Message CreateNotificationMessageContent( DBSession session, PurchaseOrder purchaseOrder)
	{
		Message result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreCreateNotificationMessageContent( session, purchaseOrder);
			}

			result = _interceptor.CreateNotificationMessageContent( session, purchaseOrder);

			if( Observer != null )
			{
				Observer.PostCreateNotificationMessageContent( session, purchaseOrder);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// Void delete of one order; a failure leaves the Post hook unrun and surfaces as described for
	/// the first wrapper.
	/// </summary>
	public override void DeletePurchaseOrder( DBSession session, PurchaseOrder purchaseOrder)
	{
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreDeletePurchaseOrder( session, purchaseOrder);
			}

			_interceptor.DeletePurchaseOrder( session, purchaseOrder);

			if( Observer != null )
			{
				Observer.PostDeletePurchaseOrder( session, purchaseOrder);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}
	}

	/// <summary>
	/// Bulk delete by ids; the per-call outcome object is the interceptor's and is returned
	/// untouched.
	/// </summary>
	public override DeletePurchaseOrdersOutcome DeletePurchaseOrders(DBSession session, IdCollection ids)
	{
		DeletePurchaseOrdersOutcome result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );
			
			if( Observer != null )
			{
				Observer.PreDeletePurchaseOrders( session, ids );
			}

			result = _interceptor.DeletePurchaseOrders( session, ids );

			if( Observer != null )
			{
				Observer.PostDeletePurchaseOrders( session, ids );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}

	/// <summary>
	/// Takes no session; the order and recipient address are forwarded unchanged to the hooks and
	/// the interceptor.
	/// </summary>
	public override Message BuildPurchaseOrderEmail(PurchaseOrder purchaseOrder, string toAddress)
	{
		Message result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );
      
			if( Observer != null )
			{
				Observer.PreBuildPurchaseOrderEmail(purchaseOrder, toAddress);
			}

			result = _interceptor.BuildPurchaseOrderEmail(purchaseOrder, toAddress);
      
			if( Observer != null )
			{
				Observer.PostBuildPurchaseOrderEmail(purchaseOrder, toAddress);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// The SearchHandler returned here is the type that GetPurchasingSearchResults takes as input.
	/// </summary>
	public override SearchHandler SearchPurchasing(DBSession session, string searchTerms)
	{
		SearchHandler result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );
      
			if( Observer != null )
			{
				Observer.PreSearchPurchasing(session, searchTerms);
			}

			result = _interceptor.SearchPurchasing(session, searchTerms);
      
			if( Observer != null )
			{
				Observer.PostSearchPurchasing(session, searchTerms);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// Fetches rows for a handler, such as one returned by SearchPurchasing, as a DataSet from the
	/// interceptor.
	/// </summary>
	public override DataSet GetPurchasingSearchResults(DBSession session, SearchHandler searchHandler)
	{
		DataSet result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );
      
			if( Observer != null )
			{
				Observer.PreGetPurchasingSearchResults(session, searchHandler);
			}

			result = _interceptor.GetPurchasingSearchResults(session, searchHandler);
      
			if( Observer != null )
			{
				Observer.PostGetPurchasingSearchResults(session, searchHandler);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}

	/// <summary>
	/// Returns the interceptor's PurchaseOrder, which may be a different object from the one passed
	/// in; the hooks see only the argument.
	/// </summary>
	public override PurchaseOrder CreatePurchaseOrder( DBSession session, PurchaseOrder o )
	{
		PurchaseOrder result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreCreatePurchaseOrder( session, o );
			}

			result = _interceptor.CreatePurchaseOrder( session, o );

			if( Observer != null )
			{
				Observer.PostCreatePurchaseOrder( session, o );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}
	
	/// <summary>
	/// Void save of an order; no result is returned, so success is signalled only by the absence of
	/// an exception.
	/// </summary>
	public override void PersistPurchaseOrder( DBSession session, PurchaseOrder o )
	{
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PrePersistPurchaseOrder( session, o );
			}

			_interceptor.PersistPurchaseOrder( session, o );

			if( Observer != null )
			{
				Observer.PostPersistPurchaseOrder( session, o );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e);
		}
	}
	
	/// <summary>
	/// Two-argument read; the overload below adds obtainLock and reaches the three-argument
	/// interceptor and observer methods.
	/// </summary>
	public override PurchaseOrder GetPurchaseOrder( DBSession session, object id )
	{
		PurchaseOrder result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetPurchaseOrder( session, id );
			}

			result = _interceptor.GetPurchaseOrder( session, id );

			if( Observer != null )
			{
				Observer.PostGetPurchaseOrder( session, id );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}
	
	/// <summary>
	/// Forwards obtainLock unchanged, so this wrapper itself takes no lock on the order.
	/// </summary>
	public override PurchaseOrder GetPurchaseOrder( DBSession session, object id, bool obtainLock )
	{
		PurchaseOrder result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetPurchaseOrder( session, id, obtainLock );
			}

			result = _interceptor.GetPurchaseOrder( session, id, obtainLock );

			if( Observer != null )
			{
				Observer.PostGetPurchaseOrder( session, id, obtainLock );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}	

	/// <summary>
	/// Converts a PurchaseOrderInfo; a second Convert overload below does the same for
	/// LineItemInfo.
	/// </summary>
	public override PurchaseOrder Convert( DBSession session, PurchaseOrderInfo info )
	{
		PurchaseOrder result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreConvert( session, info );
			}

			result = _interceptor.Convert( session, info );

			if( Observer != null )
			{
				Observer.PostConvert( session, info );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}	

	/// <summary>
	/// Returns the interceptor's full collection; this wrapper adds no paging or filtering.
	/// </summary>
	public override PurchaseOrderCollection GetAllPurchaseOrders( DBSession session )
	{
		PurchaseOrderCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetAllPurchaseOrders( session );
			}

			result = _interceptor.GetAllPurchaseOrders( session );

			if( Observer != null )
			{
				Observer.PostGetAllPurchaseOrders( session );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}	
	
	/// <summary>
	/// Info counterpart of GetAllPurchaseOrders, with the same wrapping.
	/// </summary>
	public override PurchaseOrderInfoCollection GetAllPurchaseOrderInfos( DBSession session )
	{
		PurchaseOrderInfoCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetAllPurchaseOrderInfos( session );
			}

			result = _interceptor.GetAllPurchaseOrderInfos( session );

			if( Observer != null )
			{
				Observer.PostGetAllPurchaseOrderInfos( session );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}	
	
	/// <summary>
	/// Single-info read by id; the id is passed as object, so its type is checked only further
	/// down.
	/// </summary>
	public override PurchaseOrderInfo GetPurchaseOrderInfo( DBSession session, object id )
	{
		PurchaseOrderInfo result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetPurchaseOrderInfo( session, id );
			}

			result = _interceptor.GetPurchaseOrderInfo( session, id );

			if( Observer != null )
			{
				Observer.PostGetPurchaseOrderInfo( session, id );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}	

	/// <summary>
	/// Returns the interceptor's bool about the lock; a false result is not turned into an
	/// exception here.
	/// </summary>
	public override bool LockPurchaseOrder( DBSession session, PurchaseOrder lockableObject)
	{
		bool result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreLockPurchaseOrder( session, lockableObject);
			}

			result = _interceptor.LockPurchaseOrder( session, lockableObject);

			if( Observer != null )
			{
				Observer.PostLockPurchaseOrder( session, lockableObject);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}

	/// <summary>
	/// Mirrors LockPurchaseOrder; the bool comes from the interceptor unchanged.
	/// </summary>
	public override bool UnlockPurchaseOrder( DBSession session, PurchaseOrder lockableObject)
	{
		bool result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreUnlockPurchaseOrder( session, lockableObject);
			}

			result = _interceptor.UnlockPurchaseOrder( session, lockableObject);

			if( Observer != null )
			{
				Observer.PostUnlockPurchaseOrder( session, lockableObject);
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}

	/// <summary>
	/// Like CreatePurchaseOrder: the returned line item comes from the interceptor, and the hooks
	/// see only the argument.
	/// </summary>
	public override LineItem CreateLineItem( DBSession session, LineItem o )
	{
		LineItem result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreCreateLineItem( session, o );
			}

			result = _interceptor.CreateLineItem( session, o );

			if( Observer != null )
			{
				Observer.PostCreateLineItem( session, o );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e);
		}

		return result; 
	}
	
	/// <summary>
	/// Void save of a line item, wrapped like PersistPurchaseOrder.
	/// </summary>
	public override void PersistLineItem( DBSession session, LineItem o )
	{
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PrePersistLineItem( session, o );
			}

			_interceptor.PersistLineItem( session, o );

			if( Observer != null )
			{
				Observer.PostPersistLineItem( session, o );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e);
		}
	}
	
	/// <summary>
	/// Line item read by id; there is no lock overload for line items in this wrapper.
	/// </summary>
	public override LineItem GetLineItem( DBSession session, object id )
	{
		LineItem result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetLineItem( session, id );
			}

			result = _interceptor.GetLineItem( session, id );

			if( Observer != null )
			{
				Observer.PostGetLineItem( session, id );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}

	/// <summary>
	/// LineItemInfo overload of Convert; it reaches the interceptor and observer overloads that
	/// take LineItemInfo.
	/// </summary>
	public override LineItem Convert( DBSession session, LineItemInfo info )
	{
		LineItem result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreConvert( session, info );
			}

			result = _interceptor.Convert( session, info );

			if( Observer != null )
			{
				Observer.PostConvert( session, info );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}
	
	/// <summary>
	/// Returns every line item the interceptor yields, with no filtering here.
	/// </summary>
	public override LineItemCollection GetAllLineItems( DBSession session )
	{
		LineItemCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetAllLineItems( session );
			}

			result = _interceptor.GetAllLineItems( session );

			if( Observer != null )
			{
				Observer.PostGetAllLineItems( session );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}
	
	/// <summary>
	/// Info counterpart of GetAllLineItems.
	/// </summary>
	public override LineItemInfoCollection GetAllLineItemInfos( DBSession session )
	{
		LineItemInfoCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetAllLineItemInfos( session );
			}

			result = _interceptor.GetAllLineItemInfos( session );

			if( Observer != null )
			{
				Observer.PostGetAllLineItemInfos( session );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}
	
	/// <summary>
	/// Single line item info by id, wrapped like GetPurchaseOrderInfo.
	/// </summary>
	public override LineItemInfo GetLineItemInfo( DBSession session, object id )
	{
		LineItemInfo result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetLineItemInfo( session, id );
			}

			result = _interceptor.GetLineItemInfo( session, id );

			if( Observer != null )
			{
				Observer.PostGetLineItemInfo( session, id );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}
	
	/// <summary>
	/// Looks line items up by order number string rather than id; the string is forwarded without
	/// checks.
	/// </summary>
	public override LineItemCollection GetLineItems( DBSession session, string purchaseOrderNumber )
	{
		LineItemCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetLineItems( session, purchaseOrderNumber );
			}

			result = _interceptor.GetLineItems( session, purchaseOrderNumber );

			if( Observer != null )
			{
				Observer.PostGetLineItems( session, purchaseOrderNumber );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}	
	
	/// <summary>
	/// Returns a collection rather than a single order, so several or no orders can match one
	/// number.
	/// </summary>
	public override PurchaseOrderCollection GetPurchaseOrderByNumber( DBSession session, string purchaseOrderNumber )
	{
		PurchaseOrderCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreGetPurchaseOrderByNumber( session, purchaseOrderNumber );
			}

			result = _interceptor.GetPurchaseOrderByNumber( session, purchaseOrderNumber );

			if( Observer != null )
			{
				Observer.PostGetPurchaseOrderByNumber( session, purchaseOrderNumber );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}
	
	/// <summary>
	/// Software licenses are looked up by order number through the same wrapper shape as every
	/// other call.
	/// </summary>
	public override SoftwareLicenseCollection FindSoftwareLicenses( DBSession session, string purchaseOrderNumber )
	{
		SoftwareLicenseCollection result; 
		try
		{
			Stopwatch stopwatch = Log.TraceIn( ServiceLoggingCategory );

			if( Observer != null )
			{
				Observer.PreFindSoftwareLicenses( session, purchaseOrderNumber );
			}

			result = _interceptor.FindSoftwareLicenses( session, purchaseOrderNumber );

			if( Observer != null )
			{
				Observer.PostFindSoftwareLicenses( session, purchaseOrderNumber );
			}
			Log.TraceOut( ServiceLoggingCategory, stopwatch );
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e)
		{
			throw new PurchasingException( e );
		}

		return result; 
	}

	#endregion

	#region Lifecycle Methods
	/// <summary>
	/// After this returns, _interceptor and Observer are null, so business calls on this instance
	/// can no longer reach an interceptor.
	/// </summary>
	public override void Dispose()
	{
		Dispose(true);
		// Take yourself off the Finalization queue 
		// to prevent finalization code for this object
		// from executing a second time.
		GC.SuppressFinalize( this );
	}

	/// <summary>
	/// Both Dispose() and the finalizer land here; the _disposed check makes OnDispose run only on
	/// the first of them.
	/// </summary>
	private void Dispose( bool disposeManagedResources )
	{
	if( !this._disposed )
		{
		OnDispose();

			// OnDispose catches all its own exceptions, so this line is always reached and later
			// Dispose calls do nothing.
			_disposed = true;	
		}
	}

	/// <summary>
	/// The cast sits outside the try, so an initData of the wrong type throws InvalidCastException
	/// unwrapped; a null initData is stored as null credentials.
	/// </summary>
	public override void OnInit(object initData)
	{
		_credentials = (SecurityCredentials) initData;
		try
		{
			InitializeInterceptorInstance();
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch( Exception e )
		{
			// Other setup failures, such as a strategy class that cannot be loaded, are reported
			// as a component initialization error for this wrapper.
			throw new PurchasingException( e, ErrorCode.ComponentInitializationError, "PurchasingLocal" );
		}
	}

	/// <summary>
	/// Acts only when the shared strategy exists and is a singleton, and does nothing in every
	/// other case. It reinitialises the shared implementation with the credentials stored by
	/// OnInit, not with initData.
	/// </summary>
	public override void OnReinit(object initData)
	{
		PurchasingImpl tmpImpl;
		
		if( IsCreationStrategyInitialized == true && CreationStrategy is SingletonInstanceCreationStrategy )
		{
			// Holding the shared lock keeps reinit from overlapping strategy setup, register,
			// dispose or release on any instance.
			lock( ObjectLock )
			{
				tmpImpl = (PurchasingImpl)CreationStrategy.GetInstance (ImplementationClassName );
				tmpImpl.OnReinit(_credentials);
			}
		}
	}
	
	/// <summary>
	/// The implementation is obtained first because PurchasingSecure is constructed around it; the
	/// interceptor gets the same credentials through OnInit before that delegator is attached.
	/// </summary>
	private void InitializeInterceptorInstance()
	{
		PurchasingImpl instance = GetImplementationInstance();

		IPurchasingSecureDelegator secure = new PurchasingSecure( instance );
		_interceptor = InterceptorHelper.GetInterceptorInstance();
		_interceptor.OnInit( _credentials );
		_interceptor.SecureDelegator = secure;
	}
	
	/// <summary>
	/// The first call in the process builds the static strategy from configuration; every call then
	/// asks that strategy for an implementation and stamps the configured strategy type on it.
	/// </summary>
	private PurchasingImpl GetImplementationInstance()
	{	
		PurchasingImpl instance = null;
		// Read before the lock so the type stamped at the end is set on every call, including
		// calls that skip setup.
		InstanceCreationStrategyType strategyType = Purchasing.ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;
		
		// Double-checked locking: the unlocked test avoids the lock once setup is done, and the
		// test inside the lock stops a thread that waited from building the strategy again.
		if ( IsCreationStrategyInitialized == false )
		{
			lock( ObjectLock )
			{
				if ( IsCreationStrategyInitialized == false )
				{
					ImplementationClassName = Purchasing.ConfigurationManager.DeploymentSpec.ImplementationClass;
					strategyType = Purchasing.ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;
					
					ConfigurationSection rampComponentConfigSection = RampComponentConfiguration.GetComponentFrameworkConfigurationSection();
					// The parameter name is the enum member's name plus InstanceCreationStrategy;
					// for a member named Example the key is ExampleInstanceCreationStrategy, and
					// its Class attribute holds the type name to load.
					string strategyClass = rampComponentConfigSection.GetParameter( Enum.GetName( typeof(InstanceCreationStrategyType ), strategyType ) + "InstanceCreationStrategy").GetAttribute( "Class" ).Value;
					// If the name cannot be resolved, Type.GetType returns null and
					// Activator.CreateInstance then throws, which OnInit reports as an
					// initialization error.
					Type strategyClassType = Type.GetType( strategyClass ) ;

					CreationStrategy = (IInstanceCreationStrategy)Activator.CreateInstance ( strategyClassType );
					Log.Debug( ServiceLoggingCategory, "Using " + CreationStrategy + " to obtain instance of PurchasingImpl" );
				}
			
				if ( CreationStrategy == null )
				{
					throw new PurchasingException( ErrorCode.ComponentInitializationError, "Purchasing Strategy" );
				}

				// With a singleton strategy, a wrapper that enters the lock fetches the instance
				// and initialises it with its own credentials; wrappers arriving after setup skip
				// this block and reuse the instance without calling OnInit.
				if ( CreationStrategy is SingletonInstanceCreationStrategy )
				{
					instance = (PurchasingImpl)CreationStrategy.GetInstance (ImplementationClassName );
					instance.OnInit( _credentials );
				}

				// Set only after the strategy has been built and checked, so a setup that throws
				// leaves the flag false and the next call tries again.
				IsCreationStrategyInitialized = true;
			}
		}
		
		// Reached unless this call fetched the singleton above. Only the always-create strategy
		// gets OnInit here; a singleton instance is not reinitialised, and other strategies get
		// none from this method.
		if( instance == null )
		{
			instance = (PurchasingImpl)CreationStrategy.GetInstance (ImplementationClassName );
			
			if ( CreationStrategy is AlwaysCreateInstanceCreationStrategy )
			{
				instance.OnInit( _credentials ); 
			}		
		}
		
		// Stamped on every returned instance, whether it was new or shared.
		instance.CreationStrategyType = strategyType;
		
		return instance;
	}

	/// <summary>
	/// Registration is forwarded under the shared lock and wrapped like the business calls; it
	/// needs OnInit to have set _interceptor.
	/// </summary>
	public override void OnRegister()
	{
		try
		{
			lock( ObjectLock )
			{
				_interceptor.OnRegister();
			}
		}
		catch( TrackIt.Framework.ErrorHandling.BaseException )
		{
			throw;
		}
		catch(Exception e)
		{
			throw new PurchasingException( e);
		}
	}
	
	/// <summary>
	/// The interceptor is disposed under the shared lock, and failures are logged rather than
	/// thrown, so disposal and the finalizer never raise.
	/// </summary>
	public override void OnDispose()
	{
		try
		{
		lock( ObjectLock )	
		{	
			if( _interceptor != null )
			_interceptor.OnDispose();
			// A clean dispose re-arms the shared warning flag, so the next failure is logged
			// again.
			_logOnDisposeError = true;
		}
		}
		catch( Exception e)
		{
		// Because the flag is static, repeated failures across all instances produce one warning
		// until some dispose succeeds.
		if( _logOnDisposeError == true )
			{
				Log.Warn( ServiceLoggingCategory, "Problems disposing Local Wrapper. Details: " + e.Message );
				_logOnDisposeError = false;
			}
		}
		finally
		{
			// Cleared even when disposal fails, so this wrapper never forwards again after
			// OnDispose.
			_interceptor = null;
			Observer = null;
		}
	}

	/// <summary>
	/// Works like OnDispose but keeps _interceptor and Observer, so the wrapper can still forward
	/// calls after a release; failures are logged and never rethrown.
	/// </summary>
	public override void OnRelease()
	{
		try
		{
		lock( ObjectLock )	
			{	
			if( _interceptor != null )
				_interceptor.OnRelease();
			_logOnReleaseError = true;
		}
		}
		catch( Exception e)
		{
		// Uses its own static flag, so release warnings are throttled separately from dispose
		// warnings.
		if( _logOnReleaseError == true )
			{
				Log.Warn( ServiceLoggingCategory, "Problems releasing Local Wrapper. Details: " + e.Message );
				_logOnReleaseError = false;
			}
		}
	}
	#endregion		

	#endregion

}
}
