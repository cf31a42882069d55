/*
 * Tests of the purchasing component, using the Component and Session from the test base. They
 * check that an observer's pre and post hooks run around a call and that the lifecycle calls leave
 * host and port as documented. A disposed component refuses calls, a component loaded fresh fails
 * on every start when its interceptor class can't load, and deleting orders without the right is
 * refused.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Loader;

using TrackIt.Business.Purchasing;
using TrackIt.Business.Purchasing.PurchasingImpl;
using TrackIt.Core.BOM;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;

using Xunit;

namespace TrackIt.Business.Purchasing.Tests
{
    public class ComponentTests : PurchasingTestBase
    {
        /// <summary>
        /// Overrides only the two hooks around GetNextPurchaseOrderNumber and records their order,
        /// so the test can check that Pre runs before Post and that each runs once.
        /// </summary>
        private class RecordingObserver : AbstractPurchasingObserver
        {
            public readonly List<string> Calls = new List<string>();

            public override void PreGetNextPurchaseOrderNumber(DBSession session)
            {
                Calls.Add("Pre");
            }

            public override void PostGetNextPurchaseOrderNumber(DBSession session)
            {
                Calls.Add("Post");
            }
        }

        [Fact]
        public void StartedComponentCallsThroughTheChainWithTheObserverAround()
        {
            RecordingObserver observer = new RecordingObserver();
            Component.Observer = observer;

            int number = Component.GetNextPurchaseOrderNumber(Session);

            Assert.True(number > 0);
            Assert.Equal(new[] { "Pre", "Post" }, observer.Calls);
        }

        [Fact]
        public void LifecycleCallsBehaveAsDocumented()
        {
            PurchasingLocal component = Start(Alice);
            // Host and Port are first set to other values, so the assertions below show that the
            // calls that follow restore the machine name and -1.
            component.Host = "elsewhere";
            component.Port = 80;
            component.OnRegister();
            component.OnReinit(Alice);
            component.OnRelease();

            Assert.Equal(Environment.MachineName, component.Host);
            Assert.Equal(-1, component.Port);
            Assert.Equal("Purchasing", component.GetInstanceInformation().Name);
            Assert.Equal("TrackIt.Business.Purchasing.PurchasingImpl.PurchasingImpl", component.GetInstanceInformation().ImplementationClass);
            Assert.True(component.GetNextPurchaseOrderNumber(Session) > 0);

            component.Dispose();
            // The second Dispose must not throw; after it, a call raises PurchasingException.
            component.Dispose();
            Assert.Throws<PurchasingException>(() => component.GetNextPurchaseOrderNumber(Session));
        }

        /// <summary>
        /// A fresh copy of the component, as in a new host process, whose settings name an
        /// interceptor class that does not exist: every start fails, not only the first.
        /// </summary>
        [Fact]
        public void AnInterceptorClassThatCannotBeLoadedFailsEveryStart()
        {
            // A new collectible load context gives fresh static state, so the changed settings and
            // any remembered start failure stay out of the other tests' types. Every type from it
            // must therefore be reached through reflection.
            Assembly fresh = new AssemblyLoadContext("host", true).LoadFromAssemblyPath(typeof(PurchasingLocal).Assembly.Location);
            object spec = fresh.GetType("TrackIt.Business.Purchasing.Purchasing+ConfigurationManager").GetProperty("DeploymentSpec").GetValue(null);
            spec.GetType().GetProperty("InterceptorClass").SetValue(spec, "TrackIt.NoSuchInterceptor");
            object credentials = Activator.CreateInstance(fresh.GetType("TrackIt.Core.Credential.SecurityCredentials"), "alice", new string[0]);

            for (int start = 1; start <= 2; start++)
            {
                object component = Activator.CreateInstance(fresh.GetType(typeof(PurchasingLocal).FullName));
                // Invoke wraps whatever OnInit throws in TargetInvocationException. The inner type
                // is compared by full name because the fresh context's PurchasingException is a
                // different type from the test's.
                TargetInvocationException failed = Assert.Throws<TargetInvocationException>(() => component.GetType().GetMethod("OnInit").Invoke(component, new[] { credentials }));
                Assert.Equal(typeof(PurchasingException).FullName, failed.InnerException.GetType().FullName);
            }
        }

        [Fact]
        public void DeletingOrdersWithoutTheRightIsRefused()
        {
            using (PurchasingLocal bobs = Start(Bob))
            {
                // The component and the session share one user, and the refusal must surface
                // directly as SecurityException.
                Assert.Throws<SecurityException>(() => bobs.DeletePurchaseOrders(new DBSession(Bob), new IdCollection { 1 }));
            }
        }
    }
}
