/*
 * Checks the bridge between the editor and the engine library end to end. Each test first calls
 * Run with its resource item, which sets MatthewMain.Ghost, and then drives the engine through
 * IGhost. The tests cover type and property caching, string round trips, property values,
 * collections, function invocation, serialization and event delivery.
 */
using Mark;
using Matthew;
using Matthew.Bindings;
using Matthew.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;
using static Tests.Engine;

namespace Tests
{
    public unsafe class BridgeTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets a fresh ResourceItem.
        /// </summary>
        private readonly IntPtr _Item = Engine_NewInstance("ResourceItem");
        private readonly IGhost _Ghost;

        public BridgeTests()
        {
            Run(_Item);
            _Ghost = MatthewMain.Ghost;
        }

        /// <summary>
        /// Looks up the type entity again on each call and asks the engine directly, without
        /// PropertyModel's cache.
        /// </summary>
        private IntPtr Property(string name) => _Ghost.GetProperty(_Ghost.GetTypeEntity("ResourceItem"), name);

        [Fact]
        public void ConnectHandsEveryResponseToTheEngine()
        {
            // Every entry point the engine needs must be registered under its name.
            foreach (var name in new[] {
                "Shepherd.Launch", "Shepherd.ConnectWebView", "Shepherd.ConnectInterop", "Shepherd.Close",
                "Shepherd.ChangedLocked", "Shepherd.ShowSplashScreen", "Shepherd.AddPrerequisite",
                "Shepherd.CompletePrerequisite", "Shepherd.LoadingHint", "Shepherd.CloseSplashScreen",
                "Shepherd.SetWatcherCall", "Shepherd.AddWatcher", "Shepherd.SetWatcherInteger",
                "Shepherd.SetWatcherString", "Shepherd.UpdateWatcher", "Helium.ConnectWebView", "Helium.Run",
                "Helium.RaiseEvent", "Helium.FinalizeType", "Helium.FinalizeProperty" })
                Assert.NotEqual(IntPtr.Zero, Engine_Response(name));

            // Cleared first, so the check proves that ConnectInterop binds the Interop delegates
            // from the library.
            Luke.Controls.Interop.View_SetFocus = null;
            ((delegate* unmanaged[Cdecl]<IntPtr, void>)Engine_Response("Shepherd.ConnectInterop"))(Library);
            Assert.NotNull(Luke.Controls.Interop.View_SetFocus);

            // VERSION comes from the library; an unknown key gives null.
            Assert.Equal("0.1.0", MarkMain.QueryLibraryInfo("VERSION"));
            Assert.Null(MarkMain.QueryLibraryInfo("NO_SUCH_KEY"));
        }

        [Fact]
        public void RunSyncsTheResourceItems()
        {
            var other = Engine_NewInstance("ResourceItem");
            Run(_Item, IntPtr.Zero, other);
            // Each pointer becomes an AssetItem in order, and a zero pointer stays null, read back
            // here as zero.
            Assert.Equal(new[] { _Item, IntPtr.Zero, other }, MatthewMain.AssetItems.ConvertAll(item => item?.GetPtr() ?? IntPtr.Zero));

            // Running with no items leaves an empty list, not the previous one.
            Run();
            Assert.Empty(MatthewMain.AssetItems);
        }

        [Fact]
        public void TypesAndPropertiesAreLookedUpAndCachedOnce()
        {
            var type = ReflectionType.GetType("ResourceItem");
            Assert.Same(type, _Ghost.GetType("ResourceItem"));
            // The engine's type cache holds a GCHandle to the very same managed instance.
            Assert.Same(type, GCHandle.FromIntPtr(_Ghost.TypeCache(type.Entity)).Target);
            Assert.Equal(IntPtr.Zero, _Ghost.GetTypeEntity("NoSuchType"));
            Assert.Null(ReflectionType.GetType("NoSuchType"));

            // The second lookup finds the handle in the property cache and returns the same
            // PropertyModel.
            Assert.Same(PropertyModel.GetProperty(type, "Name"), PropertyModel.GetProperty(type, "Name"));
            Assert.Null(PropertyModel.GetProperty(type, "NoSuchProperty"));
        }

        /// <summary>
        /// Not inlined, so that no local in the test keeps the model reachable and the collector
        /// can reclaim it once its handle is freed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference CachedProperty() =>
            new WeakReference(PropertyModel.GetProperty(ReflectionType.GetType("ResourceItem"), "Count"));

        [Fact]
        public void DroppedCachesFreeTheirTags()
        {
            var type = ReflectionType.GetType("ResourceItem");
            var property = CachedProperty();
            // The tags are expected to be freed here, so the property model dies and GetType
            // builds a new type instance.
            Engine_DropCaches();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(property.IsAlive);
            Assert.NotSame(type, ReflectionType.GetType("ResourceItem"));
        }

        [Fact]
        public void StringsKeepTheirText()
        {
            // Accented Latin and CJK characters show that each string kind keeps every character.
            const string text = "Grüße, 世界";
            foreach (var (type, write, read) in new (string, Action<IntPtr, string>, Func<IntPtr, string>)[] {
                ("string", _Ghost.ToNativeString, _Ghost.FromNativeString),
                ("wstring", _Ghost.ToNativeWString, _Ghost.FromNativeWString),
                ("name", _Ghost.ToNativeName, _Ghost.FromNativeName) })
            {
                var instance = Engine_NewInstance(type);
                // A dynamic instance reports its type entity, and its data pointer is where the
                // string itself lives.
                Assert.Equal(_Ghost.GetTypeEntity(type), _Ghost.GetDynamicType(instance));
                var data = _Ghost.GetDynamicData(instance);
                write(data, text);
                Assert.Equal(text, read(data));
            }
        }

        [Fact]
        public void PropertyValuesGoInAndOut()
        {
            _Ghost.SetPropertyValueString(_Item, Property("Name"), "Ünïcode");
            Assert.Equal("Ünïcode", _Ghost.GetPropertyValueString(_Item, Property("Name")));
            // Count also takes and gives its value as text, here "42".
            _Ghost.SetPropertyValueString(_Item, Property("Count"), "42");
            Assert.Equal("42", _Ghost.GetPropertyValueString(_Item, Property("Count")));

            var value = 7;
            // The indirect form copies through a pointer to a native int, here a stack local.
            _Ghost.SetPropertyValueIndirect(_Item, Property("Count"), (IntPtr)(&value));
            var read = 0;
            _Ghost.GetPropertyValueIndirect(_Item, Property("Count"), (IntPtr)(&read));
            Assert.Equal(7, read);

            var text = Engine_NewInstance("string");
            // For a string property, the target address is a native string's data, read back with
            // FromNativeString.
            _Ghost.GetPropertyValueIndirect(_Item, Property("Name"), _Ghost.GetDynamicData(text));
            Assert.Equal("Ünïcode", _Ghost.FromNativeString(_Ghost.GetDynamicData(text)));
        }

        [Fact]
        public void CollectionsResizeIndexIterateAndRemove()
        {
            var values = Property("Values");
            _Ghost.ResizeVector(_Item, values, 3);
            Assert.Equal(3u, _Ghost.GetPropertyCollectionCount(_Item, values));
            var five = 5;
            // Written straight through the engine export, since IGhost has no set-by-index call.
            NativeStubs.Property_CollectionSetValueByIndex(_Item, values, (IntPtr)(&five), 2);
            // Elements come back as boxed ints; the two untouched elements after the resize read
            // 0.
            Assert.Equal(new object[] { 0, 0, 5 }, new[] { 0u, 1u, 2u }.Select(i => _Ghost.GetValueByIndex(_Item, values, i)));

            var tags = Property("Tags");
            foreach (var (key, number) in new[] { ("a", 1), ("b", 2), ("c", 3) })
            {
                var n = number;
                NativeStubs.Property_CollectionUpdateValueByStringKey(_Item, tags, (IntPtr)(&n), key);
            }
            // Removing a key that exists returns true.
            Assert.True(_Ghost.RemoveByStringKey(_Item, tags, "b"));
            Assert.False(_Ghost.ContainsStringKey(_Item, tags, "b"));
            Assert.True(_Ghost.ContainsStringKey(_Item, tags, "c"));

            var seen = new List<(object, object)>();
            var iterator = _Ghost.BeginIterate(_Item, tags);
            // Reads an entry only while IsIteratorValid holds and advances until IterateNext
            // returns false.
            for (var valid = _Ghost.IsIteratorValid(iterator); valid; valid = _Ghost.IterateNext(iterator))
                seen.Add((_Ghost.IteratorKey(iterator), _Ghost.IteratorValue(iterator)));
            _Ghost.EndIterate(iterator);
            // The entries come back as a and then c, with b gone.
            Assert.Equal(new List<(object, object)> { ("a", 1), ("c", 3) }, seen);
        }

        [Fact]
        public void InvokeRunsAFunctionOnAnInstanceAndSerializeShowsIt()
        {
            // A function is looked up as a type entity under the name Type.Function.
            var rename = _Ghost.GetTypeEntity("ResourceItem.Rename");
            var context = _Ghost.BeginInvoke(rename);
            // The context takes the function's argument, here the new name written as a native
            // string.
            _Ghost.ToNativeString(context, "renamed");
            _Ghost.Invoke(rename, context, _Item);
            _Ghost.EndInvoke(rename, context);

            _Ghost.SerializeObject(_Item, out var text);
            // Only Name changed; the other properties show their empty values.
            Assert.Equal("Name=renamed;Count=0;Values=[];Tags={}", text);
        }

        [Fact]
        public void EngineEventsReachTheTypesHandler()
        {
            var type = ReflectionType.GetType("ResourceItem");
            (string, IntPtr, uint) raised = default;
            Action<string, IntPtr, uint> handler = (name, context, size) => raised = (name, context, size);
            type.EventRaised += handler;
            // Key 1 picks the event name from ReflectionType.EventNames, here Changed, and 1 means
            // a handler took it.
            Assert.Equal(1, Engine_RaiseEvent("ResourceItem", _Item, 16, 1));
            Assert.Equal(("Changed", _Item, 16u), raised);

            type.EventRaised -= handler;
            // With no handler attached, the engine gets 0.
            Assert.Equal(0, Engine_RaiseEvent("ResourceItem", _Item, 16, 0));
        }
    }
}
