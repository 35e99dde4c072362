/*
 * Tests the model designer's code without a window. It loads and saves .torlavo files from Data
 * and checks the errors and warnings the serializer reports. It also checks the properties
 * computed from names and connections, the naming of new components and the rules for connecting
 * ports. Load gives each model its own Store, so no test sees elements of another. Describe turns
 * a model into one comparable string, which both the load test and the round-trip test use.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Modeling;
using Microsoft.VisualStudio.Modeling.Diagrams;
using Pelredex.TorlaVo;
using Pelredex.TorlaVo.Helper;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// 008 TorlaVo's models on the modeling stand-in: loading and saving .torlavo files (Data/) and
    /// the designer's rules that run without a window.
    /// </summary>
    public class TorlaVoTests
    {
        internal static string DataFile(string name)
        {
            // Model and settings files are looked up in the Data folder under the bin folder.
            // OpenItemTests uses them too.
            return Path.Combine(EngineRun.BinDir, "Data", name);
        }

        private static ComponentModel Load(string file, out SerializationResult result)
        {
            result = new SerializationResult();
            // A fresh Store for each load keeps models apart. The three null arguments leave the
            // optional parts of LoadModel unset.
            return TorlaVoSerializationHelper.Instance.LoadModel(result, new Store(typeof(TorlaVoDomainModel)), file, null, null, null);
        }

        private static ComponentModel Load(string file)
        {
            SerializationResult result;
            ComponentModel model = Load(file, out result);
            // Any messages are joined into the failure text, so a failed load shows why.
            Assert.False(result.Failed, string.Join("; ", result.Select(m => m.Message)));
            return model;
        }

        /// <summary>
        /// One line per component: kind, name, its ports and the ports their connections reach.
        /// </summary>
        private static string Describe(ComponentModel model)
        {
            // Format: type name, component name and, only for an Application, its UseAppTemplate
            // value, then a colon. After that come the ports, and each out port shows " ->
            // component/port" for each target. A component with no ports ends in ": ".
            return string.Join("\n", model.CustomComponents.Select(c => c.GetType().Name + " " + c.Name
                + (c is Pelredex.TorlaVo.Application ? " " + ((Pelredex.TorlaVo.Application)c).UseAppTemplate : "") + ": "
                + string.Join(", ", c.Ports.Select(p => p.GetType().Name + " " + p.Name
                    + string.Concat((p as OutPort)?.Targets.Select(t => " -> " + t.CustomComponent.Name + "/" + t.Name) ?? new string[0])))));
        }

        private static T Find<T>(ComponentModel model, string name) where T : NamedElement
        {
            // Single throws if no element, or more than one, has the name, so names in the test
            // models must be unique.
            return model.Store.ElementDirectory.FindElements<T>().Single(e => e.Name == name);
        }

        [Fact]
        public void LoadReadsEachComponentKindPortAndConnection()
        {
            ComponentModel model = Load(DataFile("Components.torlavo"));

            // The lines follow the order of CustomComponents as loaded from the file.
            Assert.Equal(
                "Application Shop true: InPort ShopIn, OutPort ShopOut -> Dispatcher0/DispatcherIn\n" +
                "Service Orders: OutPort OrdersOut -> Shop/ShopIn\n" +
                "Dispatcher Dispatcher0: InPort DispatcherIn\n" +
                "DBService DBService0: InPort StoreIn", Describe(model));
            // The connection keeps the id written in the file rather than a new one.
            Assert.Equal(new Guid("7a143850-13c7-4d8d-b966-ec186f235afb"), Connection.GetLinksToTargets(Find<OutPort>(model, "OrdersOut")).Single().Id);
        }

        [Fact]
        public void SavedModelLoadsBackToTheSameModel()
        {
            ComponentModel model = Load(DataFile("Components.torlavo"));
            // A unique temp name lets tests run side by side. The file is deleted in the finally
            // block.
            string saved = Path.Combine(Path.GetTempPath(), "torlavo-" + Guid.NewGuid().ToString("N") + ".torlavo");
            try
            {
                var result = new SerializationResult();
                TorlaVoSerializationHelper.Instance.SaveModel(result, model, saved);
                Assert.False(result.Failed);
                // The saved root keeps the model's id and dslVersion from the file it was loaded
                // from.
                Assert.Contains("<componentModel dslVersion=\"1.0.0.0\" Id=\"a8e15504-4d93-45c0-8d3d-a371eb3b0b5c\" xmlns=\"http://schemas.microsoft.com/dsltools/TorlaVo\">", File.ReadAllText(saved));

                ComponentModel reloaded = Load(saved);
                Assert.Equal(Describe(model), Describe(reloaded));
                // Only named elements, connections and the model are compared, in directory order,
                // so other elements may differ.
                Func<ComponentModel, Guid[]> ids = m => m.Store.ElementDirectory.AllElements
                    .Where(e => e is NamedElement || e is Connection || e is ComponentModel).Select(e => e.Id).ToArray();
                Assert.Equal(ids(model), ids(reloaded));
            }
            finally
            {
                File.Delete(saved);
            }
        }

        [Fact]
        public void TwoComponentsOfOneNameFailTheLoad()
        {
            SerializationResult result;
            // Two components named Shop give the same moniker. The load returns null and reports
            // one error.
            Assert.Null(Load(DataFile("DuplicateNames.torlavo"), out result));

            Assert.True(result.Failed);
            SerializationMessage message = result.Single();
            Assert.Equal(SerializationMessageKind.Error, message.Kind);
            Assert.Equal("The moniker '/b1f0c2d3-4e5f-4a6b-9c8d-7e6f5a4b3c21/Shop' names both 'Shop' and 'Shop'.", message.Message);
        }

        [Fact]
        public void UnknownElementIsSkippedWithAWarning()
        {
            SerializationResult result;
            ComponentModel model = Load(DataFile("UnknownElement.torlavo"), out result);

            Assert.False(result.Failed);
            SerializationMessage message = result.Single();
            Assert.Equal(SerializationMessageKind.Warning, message.Kind);
            Assert.Equal("Unexpected XML element 'cache' was skipped.", message.Message);
            Assert.Equal(6, message.Line);
            Assert.Equal("Application Shop None: ", Describe(model));
        }

        [Fact]
        public void DanglingMonikerFailsTheLoadAndLeavesTheStoreEmpty()
        {
            // The test owns the store so it can check afterwards that the failed load added
            // nothing to it.
            var store = new Store(typeof(TorlaVoDomainModel));
            var result = new SerializationResult();
            Assert.Null(TorlaVoSerializationHelper.Instance.LoadModel(result, store, DataFile("DanglingMoniker.torlavo"), null, null, null));

            Assert.True(result.Failed);
            SerializationMessage message = result.Single();
            Assert.Equal(SerializationMessageKind.Error, message.Kind);
            Assert.Equal("The moniker '/b1f0c2d3-4e5f-4a6b-9c8d-7e6f5a4b3c21/Shop/ShopIn' names no element.", message.Message);
            Assert.Equal(10, message.Line);
            Assert.Empty(store.ElementDirectory.AllElements);
        }

        [Fact]
        public void CalculatedPropertiesFollowTheNamesAndConnections()
        {
            ComponentModel model = Load(DataFile("Components.torlavo"));
            var orders = Find<Service>(model, "Orders");

            // An out port publishes "I" plus its own name. An in port subscribes to the interface
            // of the out port connected to it, and an unconnected in port, like StoreIn, gets "".
            Assert.Equal("IOrdersOut", Find<OutPort>(model, "OrdersOut").PublishInterface);
            Assert.Equal("IOrdersOut", Find<InPort>(model, "ShopIn").SubscribeInterface);
            Assert.Equal("IShopOut", Find<InPort>(model, "DispatcherIn").SubscribeInterface);
            Assert.Equal("", Find<InPort>(model, "StoreIn").SubscribeInterface);
            // MessageType and ApiName are the service name followed by a fixed suffix.
            Assert.Equal("OrdersMessageType", orders.MessageType);
            Assert.Equal("OrdersApiName", orders.ApiName);
        }

        [Fact]
        public void NameProviderNamesNewComponentsAfterTheirSiblings()
        {
            ComponentModel model = Load(DataFile("Components.torlavo"));
            Store store = model.Store;
            // The new elements are created in the loaded model's store and added before they are
            // named, so the provider sees them among their siblings.
            var application = new Pelredex.TorlaVo.Application(store);
            var dispatcher = new Dispatcher(store);
            var dbService = new Pelredex.TorlaVo.DBService(store);
            model.CustomComponents.Add(application);
            model.CustomComponents.Add(dispatcher);
            model.CustomComponents.Add(dbService);

            // A Dispatcher's name is looked up through the library helper, which gives a name that is
            // no library file back as it is; the helper is not installed here, so its answer is cached.
            LibInfo.DictNameLib["Dispatcher0"] = "Dispatcher0";
            var provider = new CustomNameProvider();
            provider.SetUniqueName(application);
            provider.SetUniqueName(dispatcher);
            provider.SetUniqueName(dbService);

            // The loaded model already has Shop, Dispatcher0 and DBService0, and the new
            // components get the names and channel below.
            Assert.Equal("Application1", application.Name);
            Assert.Equal("2", application.Chanel);
            Assert.Equal("Dispatcher1", dispatcher.Name);
            Assert.Equal("DBService1", dbService.Name);
        }

        [Fact]
        public void ConnectionBuilderJoinsAnOutPortToAFreeInPortOnce()
        {
            ComponentModel model = Load(DataFile("Components.torlavo"));
            var ordersOut = Find<OutPort>(model, "OrdersOut");
            var shopIn = Find<InPort>(model, "ShopIn");
            var storeIn = Find<InPort>(model, "StoreIn");

            // A source must be an out port and a target a free in port. ShopIn already has a
            // connection and cannot take another. An in port is no source, and a null source
            // throws ArgumentNullException.
            Assert.True(ConnectionBuilder.CanAcceptSource(ordersOut));
            Assert.False(ConnectionBuilder.CanAcceptSource(shopIn));
            Assert.True(ConnectionBuilder.CanAcceptTarget(storeIn));
            Assert.False(ConnectionBuilder.CanAcceptTarget(ordersOut));
            Assert.False(ConnectionBuilder.CanAcceptSourceAndTarget(ordersOut, shopIn));
            Assert.False(ConnectionBuilder.CanAcceptSourceAndTarget(shopIn, storeIn));
            Assert.Throws<ArgumentNullException>(() => ConnectionBuilder.CanAcceptSourceAndTarget(null, storeIn));
            Assert.True(ConnectionBuilder.CanAcceptSourceAndTarget(ordersOut, storeIn));

            // After the connection StoreIn takes its source's interface, and connecting the same
            // pair again is refused.
            var link = (Connection)ConnectionBuilder.Connect(ordersOut, storeIn);
            Assert.Same(ordersOut, link.Source);
            Assert.Same(storeIn, link.Target);
            Assert.Equal("IOrdersOut", storeIn.SubscribeInterface);
            Assert.False(ConnectionBuilder.CanAcceptSourceAndTarget(ordersOut, storeIn));
        }

        [Fact]
        public void ConnectActionConnectsTheShapesPorts()
        {
            var store = new Store(typeof(TorlaVoDomainModel));
            var result = new SerializationResult();
            // The diagram file name is new each run, so no diagram file exists, and a diagram is
            // still created for the model.
            ComponentModel model = TorlaVoSerializationHelper.Instance.LoadModelAndDiagram(result, store, DataFile("Components.torlavo"),
                Path.Combine(Path.GetTempPath(), "none-" + Guid.NewGuid().ToString("N") + ".diagram"), null, null, null);
            var diagram = PresentationViewsSubject.GetPresentation(model).OfType<TorlaVoDiagram>().Single();
            // Maps a port name to the one shape that shows that port on the diagram.
            Func<string, ShapeElement> shape = name => PresentationViewsSubject.GetPresentation(Find<ComponentPort>(model, name)).OfType<ShapeElement>().Single();

            // The diagram installs its connect action when the connection tool enters the view.
            diagram.ActiveDiagramView = new DiagramView { SelectedToolboxItemFilter = "Connection.1.0" };
            var clientView = new DiagramClientView();
            // Entering the view with the connection tool selected sets the client view's active
            // mouse action.
            diagram.OnViewMouseEnter(new DiagramPointEventArgs(null, clientView));
            MouseAction action = clientView.ActiveMouseAction;
            Assert.Equal("ConnectionConnectAction", action.GetType().Name);
            // GetConnectionTypes is not public, so it is called by reflection with null arguments.
            // Single needs exactly one connection type.
            var connectionType = ((ConnectionType[])action.GetType().GetMethod("GetConnectionTypes", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(action, new object[] { null, null })).Single();

            // Connecting through the shapes adds StoreIn after ShopIn among the targets. Starting
            // from the in port ShopIn throws InvalidOperationException.
            connectionType.CreateConnection(shape("OrdersOut"), shape("StoreIn"), null);
            Assert.Equal(new[] { "ShopIn", "StoreIn" }, Find<OutPort>(model, "OrdersOut").Targets.Select(t => t.Name));
            Assert.Throws<InvalidOperationException>(() => connectionType.CreateConnection(shape("ShopIn"), shape("StoreIn"), null));
        }
    }
}
