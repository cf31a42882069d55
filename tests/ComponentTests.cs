using System;
using System.Collections.Generic;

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
            component.Dispose();
            Assert.Throws<PurchasingException>(() => component.GetNextPurchaseOrderNumber(Session));
        }

        [Fact]
        public void DeletingOrdersWithoutTheRightIsRefused()
        {
            using (PurchasingLocal bobs = Start(Bob))
            {
                Assert.Throws<SecurityException>(() => bobs.DeletePurchaseOrders(new DBSession(Bob), new IdCollection { 1 }));
            }
        }
    }
}
