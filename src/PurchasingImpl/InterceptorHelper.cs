using System;
using System.Diagnostics;
using TrackIt.Utility.Common;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Purchasing.PurchasingImpl
{
    [DebuggerNonUserCode()]
    internal static class InterceptorHelper
    {
        #region Private Static Members

        private static object _interceptorCreationLock = new object();
        private static volatile bool _interceptorClassInitialized = false;
        private static Type _interceptorClassReflectedType;

        #endregion

        #region Public Static Methods

        public static PurchasingInterceptor GetInterceptorInstance()
        {
            PurchasingInterceptor interceptor = null;

            // The flag is checked again inside the lock, so only one thread reads the
            // configuration and resolves the type.
            if (_interceptorClassInitialized == false)
            {
                lock (_interceptorCreationLock)
                {
                    if (_interceptorClassInitialized == false)
                    {
                        // The flag is set only after the type is resolved, so other threads
                        // never see it set with the type still missing, and a failed load throws
                        // again on every call.
                        try
                        {
                            // Read configuration for interceptor class
                            string interceptorClassName = Purchasing.ConfigurationManager.DeploymentSpec.InterceptorClass;

                            // An empty or missing setting leaves the type null, so the default
                            // hook is used.
                            if (ValueUtility.IsNotEmptyOrNullString(interceptorClassName))
                            {
                                // Type.GetType needs an assembly-qualified name unless the type is
                                // in the calling assembly or mscorlib.
                                _interceptorClassReflectedType = Type.GetType(interceptorClassName);
                                if (_interceptorClassReflectedType == null)
                                {
                                    // Raise exception as interceptor class could not be loaded
                                    throw new PurchasingException(ErrorCode.ComponentInitializationError,
                                        "Service Interceptor type: " + interceptorClassName);
                                }
                            }

                            _interceptorClassInitialized = true;
                        }
                        catch (BaseException)
                        {
                            // If exception of type BaseException, simply rethrow using throw
                            // B'coz we want the call stack to be intact!
                            throw;
                        }
                        catch (Exception exObj)
                        {
                            // Encapsulate the exception
                            throw new PurchasingException(exObj, ErrorCode.ComponentInitializationError,
                                "Service Interceptor");
                        }
                    }
                }
            }

            if (_interceptorClassReflectedType != null)
            {
                // A new hook is created on every call, and the cast throws if the named type does
                // not derive from PurchasingInterceptor.
                interceptor = (PurchasingInterceptor)Activator.CreateInstance(_interceptorClassReflectedType);
            }
            else
            {
                interceptor = new PurchasingInterceptor();
            }

            return interceptor;
        }

        #endregion
    }
}
