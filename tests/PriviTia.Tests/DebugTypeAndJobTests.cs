/*
 * Checks the helpers for debug strings, type reflection, memory, enums, conversions and cached
 * number strings. It then checks the job helpers: waiting on handles in coroutines, combining
 * handles, Burst eligibility, job assertions and argument verification. Logs is the shared capture
 * helper. It subscribes to Application.logMessageReceived around one action and returns the
 * conditions of a single log type, so tests can assert both the exception thrown and the exact
 * error text written. Native containers are allocated Persistent and disposed in finally, so a
 * failed assertion does not leak them. Coroutine tests advance frames through StandInHost.Run and
 * read StandInHost.frameCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PriviTia.Misc;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Debug = UnityEngine.Debug;

namespace PriviTia.Tests
{
    /// <summary>Debug and type helpers, job helpers and checks.</summary>
    public class DebugTypeAndJobTests
    {
        /// <summary>
        /// Sample structs for TypeVerifyUtil. A byte before an int needs 3 padding bytes to align
        /// the int; two ints need none.
        /// </summary>
        private struct BytePlusInt { public byte b; public int i; }
        private struct TwoInts { public int a, b; }
        /// <summary>
        /// Six fixed bytes followed by a 2-byte short fill exactly 8 bytes, so there is no padding.
        /// </summary>
        private unsafe struct WithFixed { public fixed byte buf[6]; public short s; }
        /// <summary>
        /// Empty and HoldsEmpty cover the empty-struct check directly and through one level of
        /// nesting.
        /// </summary>
        private struct Empty { }
        private struct HoldsEmpty { public Empty e; }
        /// <summary>
        /// HoldsPointer holds a raw pointer. NestsPointer buries it one field deep, so
        /// ContainsPointer and ContainsType have to recurse to find it.
        /// </summary>
        private unsafe struct HoldsPointer { public int* p; }
        private struct NestsPointer { public int x; public HoldsPointer h; }
        /// <summary>
        /// Node refers to itself through next, which gives the field walks a cycle they must stop
        /// on.
        /// </summary>
        private class Node { public Node next; public int v; }
        private struct HoldsNode { public Node n; }

        /// <summary>
        /// Derived closes Base&lt;int&gt;, for the generic-base lookup and for Implements on
        /// classes.
        /// </summary>
        private class Base<T> { }
        private class Derived : Base<int> { }

        /// <summary>
        /// Each backing size has a High member at its top bit (the sign bit for short and long), so
        /// HasFlag's bit test is checked at the widest bit of every size.
        /// </summary>
        private enum E8 : byte { A = 1, B = 2, High = 0x80 }
        private enum E16 : short { A = 1, B = 2, High = -0x8000 }
        private enum E32 : uint { A = 1, B = 2, High = 0x80000000 }
        private enum E64 : long { A = 1, B = 2, High = long.MinValue }

        private struct FillJob : IJob
        {
            public NativeArray<int> output;
            public void Execute() { output[0] = 42; }
        }

        /// <summary>
        /// Runs the in-job checks from inside a real job. VerifyInJob must pass and VerifyNotInJob
        /// must throw; each outcome is written to flags so the test can read it after Complete.
        /// </summary>
        private struct InJobChecks : IJob
        {
            public NativeArray<int> flags;
            public void Execute()
            {
                VerifyUtil.VerifyInJob();
                flags[0] = 1;
                try { VerifyUtil.VerifyNotInJob(); }
                catch (InvalidOperationException) { flags[1] = 1; }
                VerifyUtil.VerifyIsRunningBursted<InJobChecks>(); // Burst is off: no throw
            }
        }

        /// <summary>
        /// Attribute samples for JobVerify: an explicit BurstCompile job, a NotBursted struct, a
        /// tagged interface inherited through a second interface, and a plain untagged one.
        /// </summary>
        [BurstCompile] private struct BurstedJob : IJob { public void Execute() { } }
        [NotBursted] private struct ManagedOnly { }
        [BurstVerifiable] private interface ICustomJob { }
        private interface IDerivedCustomJob : ICustomJob { }
        private struct CustomJob : IDerivedCustomJob { }
        private interface IUntagged { }
        private struct Plain : IUntagged { }

        /// <summary>
        /// Empty component whose only use is to host a coroutine.
        /// </summary>
        private sealed class Completer : MonoBehaviour { }

        // The conditions of the logs of this type raised while action runs.
        private static List<string> Logs(LogType type, Action action)
        {
            var logs = new List<string>();
            // The filter keeps only messages of the requested type, so logs at other levels raised
            // by the action don't break exact-list assertions.
            Application.LogCallback handler = (condition, stackTrace, t) => { if (t == type) logs.Add(condition); };
            Application.logMessageReceived += handler;
            try { action(); }
            finally { Application.logMessageReceived -= handler; }
            return logs;
        }

        // ---- Debug and type helpers ----

        [Fact]
        public void DebugUtilNamesAnObjectsPathAndDumpsItsData()
        {
            var root = new GameObject("Root");
            var arm = new GameObject("Arm");
            var hand = new GameObject("Hand");
            arm.transform.SetParent(root.transform);
            hand.transform.SetParent(arm.transform);
            // Names are joined from the root down with '/'. A null object yields an empty string
            // instead of throwing.
            Assert.Equal("Root/Arm/Hand", DebugUtil.GetGameObjectPath(hand));
            Assert.Equal("", DebugUtil.GetGameObjectPath(null));

            var floats = new NativeArray<float>(3, Allocator.Persistent);
            var ints = new NativeArray<int>(2, Allocator.Persistent);
            try
            {
                for (int i = 0; i < 3; i++) floats[i] = 1f;
                ints[0] = 5;
                ints[1] = -7;
                // 1f is 3F800000 in IEEE 754 and is stored little-endian, so each float prints as
                // 00 00 80 3F. A double space follows every 4th byte and a newline every 8th,
                // which puts the third float on its own line.
                Assert.Equal("00 00 80 3F  00 00 80 3F \n00 00 80 3F ", DebugUtil.GetMemoryString(floats));
                // A title line comes first, then each element on its own line, indented four
                // spaces and prefixed with its index.
                Assert.Equal("\nHp\n    0: 5\n    1: -7\n", DebugUtil.GetArrayString("Hp", ints));
            }
            finally
            {
                floats.Dispose();
                ints.Dispose();
            }
        }

        [Fact]
        public void MemoryStringWrapsAndTruncatesAndMapStringListsEveryPair()
        {
            var bytes = new byte[20];
            // The first ten bytes run 0x00, 0x11, ... 0x99, since each is i * 17.
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i * 17);
            // The second argument is how many bytes to show. Ten bytes give a full line of eight
            // and two more on the next line.
            Assert.Equal("00 11 22 33  44 55 66 77 \n88 99 ", DebugUtil.GetMemoryString(bytes, 10));
            // The third argument caps the count. Asking for 10 with a cap of 4 prints four bytes
            // and the truncation marker; asking for exactly 4 with a cap of 4 prints no marker.
            Assert.Equal("00 11 22 33 ... <truncated>", DebugUtil.GetMemoryString(bytes, 10, 4));
            Assert.Equal("00 11 22 33 ", DebugUtil.GetMemoryString(bytes, 4, 4));

            var map = new NativeHashMap<int, long>(4, Allocator.Persistent);
            try
            {
                Assert.Equal("\nEmpty\n", DebugUtil.GetMapString("Empty", map));
                map.Add(1, 10L);
                map.Add(2, 20L);
                string s = DebugUtil.GetMapString("Ids", map);
                Assert.StartsWith("\nIds\n", s);
                Assert.Contains("    Key: 1 Value: 10\n", s);
                Assert.Contains("    Key: 2 Value: 20\n", s);
                // Both pair lines have the same length, so this length check proves only those two
                // lines follow the title. Their order is not asserted, because hash map order
                // isn't fixed.
                Assert.Equal("\nIds\n".Length + 2 * "    Key: 1 Value: 10\n".Length, s.Length);
            }
            finally
            {
                map.Dispose();
            }
        }

        /// <summary>
        /// NoInlining keeps TraceFrom as its own frame. The unused parameters show how parameter
        /// types print, with a generic List shown as List`1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TraceFrom(int depth, List<string> unused)
        {
            return DebugUtil.GetStackTrace(new StackTrace(true));
        }

        [Fact]
        public void StackTraceFormatsFramesAndHidesLocationsOfLogFrames()
        {
            string[] lines = TraceFrom(1, null).Split('\n');
            // The first line is the caller of GetStackTrace, so the helper's own frame is not
            // listed. Each frame reads Namespace.Type:Method(ParamTypes), followed by (at
            // file:line).
            Assert.StartsWith("PriviTia.Tests.DebugTypeAndJobTests:TraceFrom(Int32, List`1) (at ", lines[0]);
            Assert.Matches(@"DebugTypeAndJobTests\.cs:\d+\)$", lines[0]);
            Assert.StartsWith("PriviTia.Tests.DebugTypeAndJobTests:StackTraceFormatsFramesAndHidesLocationsOfLogFrames() (at ", lines[1]);

            string logged = null;
            // The trace is taken inside the log callback, so it includes Unity's Debug.Log frame.
            // That frame appears without an "(at ...)" location, while the test method's frame
            // keeps its location.
            Application.LogCallback handler = (c, s, t) => logged = DebugUtil.GetStackTrace(new StackTrace(true));
            Application.logMessageReceived += handler;
            try { Debug.Log("trace me"); }
            finally { Application.logMessageReceived -= handler; }
            Assert.Contains("\nUnityEngine.Debug:Log(Object)\n", logged);
            Assert.Matches(@"\nPriviTia\.Tests\.DebugTypeAndJobTests:StackTraceFormatsFramesAndHidesLocationsOfLogFrames\(\) \(at .+:\d+\)\n", logged);
        }

        [Fact]
        public void TypeUtilNamesGenericsMatchesOpenInterfacesAndFindsGenericBases()
        {
            // Generic arguments are named recursively inside angle brackets, using CLR names, so
            // string shows as String.
            Assert.Equal("Dictionary<String, List<Int32>>", TypeUtil.GetFriendlyTypeName<Dictionary<string, List<int>>>());
            Assert.Equal("Int32", TypeUtil.GetFriendlyTypeName(typeof(int)));

            // Implements accepts an open generic interface definition and matches any closed form
            // the type implements. It also accepts a closed base class.
            Assert.True(typeof(List<int>).Implements(typeof(IEnumerable<>)));
            Assert.True(typeof(Derived).Implements(typeof(Base<int>)));
            Assert.False(typeof(string).Implements(typeof(IList<>)));

            Assert.Equal(typeof(Base<int>), typeof(Derived).GetGenericBaseType(typeof(Base<>)));
            Assert.Throws<ArgumentNullException>(() => ((Type)null).GetGenericBaseType(typeof(Base<>)));
            Assert.Throws<ArgumentNullException>(() => typeof(Derived).GetGenericBaseType(null));
            // Argument errors follow this order: null inputs first, then a base argument that is
            // not generic, then a type that doesn't inherit from it at all.
            Assert.Contains("is not a generic type", Assert.Throws<ArgumentException>(() => typeof(Derived).GetGenericBaseType(typeof(object))).Message);
            Assert.Contains("does not inherit from", Assert.Throws<ArgumentException>(() => typeof(string).GetGenericBaseType(typeof(Base<>))).Message);
            // An interface passes InheritsFrom, but only the base-class chain is walked.
            Assert.Contains("base type was not found", Assert.Throws<ArgumentException>(() => typeof(List<int>).GetGenericBaseType(typeof(IList<>))).Message);
        }

        [Fact]
        public void TypeVerifyUtilFindsPaddingPointersContainedTypesAndEmptyStructs()
        {
            Assert.False(TypeVerifyUtil.HasNoPadding<BytePlusInt>());
            // A byte, 3 padding bytes, then a 4-byte int: the struct is 8 bytes with 5 bytes of
            // fields, so the count is 3.
            Assert.Equal(3, TypeVerifyUtil.GetPaddingCount<BytePlusInt>());
            Assert.True(TypeVerifyUtil.HasNoPadding<TwoInts>());
            Assert.True(TypeVerifyUtil.HasNoPadding(typeof(HoldsPointer))); // a pointer counts at its size
            Assert.True(TypeVerifyUtil.HasNoPadding<WithFixed>()); // the 6-byte buffer counts whole

            Assert.True(TypeVerifyUtil.ContainsPointer<NestsPointer>());
            Assert.False(TypeVerifyUtil.ContainsPointer<TwoInts>());

            Assert.True(TypeVerifyUtil.ContainsType<NestsPointer, HoldsPointer>());
            Assert.True(TypeVerifyUtil.ContainsType<TwoInts, TwoInts>());
            Assert.False(TypeVerifyUtil.ContainsType<TwoInts, HoldsPointer>());
            // A class field whose fields lead back to it: the walks end, and it counts at pointer size.
            Assert.False(TypeVerifyUtil.ContainsPointer<HoldsNode>() || TypeVerifyUtil.ContainsType<HoldsNode, TwoInts>());
            Assert.True(TypeVerifyUtil.HasNoPadding<HoldsNode>());
            bool primitive = true;
            // Asking for a primitive as the contained type is refused: the call returns false and
            // logs one error instead of throwing.
            var errors = Logs(LogType.Error, () => primitive = TypeVerifyUtil.ContainsType<BytePlusInt, int>());
            Assert.False(primitive);
            Assert.Equal(new[] { "Can't check for primitives or enums!" }, errors);

            Assert.True(TypeVerifyUtil.IsEmptyStruct(typeof(Empty)));
            Assert.True(TypeVerifyUtil.IsEmptyStruct(typeof(HoldsEmpty)));
            Assert.False(TypeVerifyUtil.IsEmptyStruct(typeof(TwoInts)));
            // Primitives and enums are rejected rather than treated as empty structs.
            Assert.False(TypeVerifyUtil.IsEmptyStruct(typeof(int)));
            Assert.False(TypeVerifyUtil.IsEmptyStruct(typeof(E8)));
        }

        [Fact]
        public void MemUtilCopiesWithOffsetsReinterpretsFloatsAndComparesBytes()
        {
            byte[] src = { 1, 2, 3, 4, 5 };
            var dst = new byte[6];
            // The arguments are destination, source, destination offset, source offset and length,
            // so src[1..3] = 2, 3, 4 lands at dst[2..4]. The four-argument form below copies from
            // source offset 0, so 1, 2 lands at dst[4..5].
            MemUtil.MemCpy(dst, src, 2, 1, 3);
            Assert.Equal(new byte[] { 0, 0, 2, 3, 4, 0 }, dst);
            MemUtil.MemCpy(dst, src, 4, 2);
            Assert.Equal(new byte[] { 0, 0, 2, 3, 1, 2 }, dst);

            var native = new NativeArray<byte>(6, Allocator.Persistent);
            var nativeStructs = new NativeArray<TwoInts>(3, Allocator.Persistent);
            try
            {
                // The same argument order works for NativeArray targets. native[1..2] gets 4, 5
                // from src[3..4] and native[4..5] gets 1, 2, which gives 0 4 5 0 1 2.
                MemUtil.MemCpy(native, src, 1, 3, 2);
                MemUtil.MemCpy(native, src, 4, 2);
                var all = new byte[6];
                MemUtil.MemCpy(all, native, 6);
                Assert.Equal(new byte[] { 0, 4, 5, 0, 1, 2 }, all);
                var back = new byte[4];
                // Copying back out: back[1..2] takes native[4..5] = 1, 2, and back[3] takes
                // native[0] = 0.
                MemUtil.MemCpy(back, native, 1, 4, 2);
                MemUtil.MemCpy(back, native, 3, 1);
                Assert.Equal(new byte[] { 0, 1, 2, 0 }, back);

                // Struct offsets count elements, not bytes.
                TwoInts[] s = { new TwoInts { a = 1, b = 2 }, new TwoInts { a = 3, b = 4 }, new TwoInts { a = 5, b = 6 } };
                var d = new TwoInts[3];
                // d[1] receives s[2], then d[2] receives s[0]; d[0] stays default.
                MemUtil.MemCpyStruct(d, s, 1, 2, 1);
                MemUtil.MemCpyStruct(d, s, 2, 1);
                Assert.Equal(new[] { default, s[2], s[0] }, d);
                MemUtil.MemCpyStruct(nativeStructs, s, 2, 0, 1);
                MemUtil.MemCpyStruct(nativeStructs, s, 1, 1);
                var d2 = new TwoInts[3];
                // After the two writes above, nativeStructs holds default, s[0], s[0]. So d2[0..1]
                // both get s[0], and d2[2] gets element 0, which is default.
                MemUtil.MemCpyStruct(d2, nativeStructs, 0, 1, 2);
                MemUtil.MemCpyStruct(d2, nativeStructs, 2, 1);
                Assert.Equal(new[] { s[0], s[0], default }, d2);
            }
            finally
            {
                native.Dispose();
                nativeStructs.Dispose();
            }

            // The bits are reinterpreted, not converted. -0f differs from 0f only in the sign bit,
            // which as an int is int.MinValue.
            Assert.Equal(0x3F800000, MemUtil.FloatToIntBits(1f));
            Assert.Equal(int.MinValue, MemUtil.FloatToIntBits(-0f));
            Assert.Equal(1f, MemUtil.IntToFloatBits(0x3F800000));

            Assert.True(new TwoInts { a = 1, b = 2 }.StructCmp(new TwoInts { a = 1, b = 2 }));
            Assert.False(new TwoInts { a = 1, b = 2 }.StructCmp(new TwoInts { a = 1, b = 3 }));
            // StructCmp compares bytes, not values. 0f and -0f are equal as floats but differ in
            // bits, while a NaN with the same bit pattern compares equal to itself.
            Assert.False(0f.StructCmp(-0f));
            Assert.True(float.NaN.StructCmp(float.NaN));
        }

        [Fact]
        public void EnumHasFlagTestsSharedBitsForEveryBackingSize()
        {
            Assert.True(EnumUtil.HasFlag(E8.A | E8.High, E8.High));
            // HasFlag is true when the two values share any set bit, and a zero flag never
            // matches.
            Assert.True(EnumUtil.HasFlag(E8.A, E8.A | E8.B)); // any shared bit, unlike Enum.HasFlag
            Assert.False(EnumUtil.HasFlag(E8.A, E8.B));
            Assert.False(EnumUtil.HasFlag(E8.A, (E8)0));
            // The same pair of checks repeats for 16-, 32- and 64-bit backings, each including
            // that size's top bit.
            Assert.True(EnumUtil.HasFlag(E16.A | E16.High, E16.High));
            Assert.False(EnumUtil.HasFlag(E16.A, E16.B));
            Assert.True(EnumUtil.HasFlag(E32.A | E32.High, E32.High));
            Assert.False(EnumUtil.HasFlag(E32.A, E32.B));
            Assert.True(EnumUtil.HasFlag(E64.A | E64.High, E64.High));
            Assert.False(EnumUtil.HasFlag(E64.A, E64.B));
        }

        [Fact]
        public void ConversionColorAndNumberStringHelpersKeepTheirRules()
        {
            Assert.Equal(new Vector3Int(3, -4, 0), new int2(3, -4).AsVector3Int());
            Assert.Equal(new float3(1, 2, 0), new float2(1, 2).AsFloat3());
            Assert.Equal(new float2(1, 2), new float3(1, 2, 3).AsFloat2());
            Assert.Equal(new float2(1, 2), new Vector3(1, 2, 3).AsFloat2());
            var q = new Quaternion(1, 2, 3, 4);
            Assert.Equal(new float4(1, 2, 3, 4), q.AsFloat4());
            // Quaternion and float4 map x, y, z, w in order, so the round trip returns an equal
            // quaternion.
            Assert.Equal(q, q.AsFloat4().AsQuaternion());

            var color = new Color(0.1f, 0.2f, 0.3f, 1f);
            // WithAlpha returns a copy in which only the alpha is replaced.
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.5f), color.WithAlpha(0.5f));

            CultureInfo culture = CultureInfo.CurrentCulture;
            // Invariant culture makes the decimal separator a point. The caller's culture is
            // restored in finally.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("-17", NumberStringCache.GetString(-17));
                // Repeat calls return the same string instance, which shows the value is cached.
                Assert.Same(NumberStringCache.GetString(-17), NumberStringCache.GetString(-17));
                Assert.Equal("2.5", NumberStringCache.GetSingleDecimalString(2.46f));
                // Values are rounded to one decimal before lookup, so 2.46 and 2.54 both become
                // 2.5 and share one cached string. 2.44 rounds to 2.4, -0.26 to -0.3 and 0.04 to
                // 0.0.
                Assert.Same(NumberStringCache.GetSingleDecimalString(2.46f), NumberStringCache.GetSingleDecimalString(2.54f));
                Assert.Equal("2.4", NumberStringCache.GetSingleDecimalString(2.44f));
                Assert.Equal("-0.3", NumberStringCache.GetSingleDecimalString(-0.26f));
                Assert.Equal("0.0", NumberStringCache.GetSingleDecimalString(0.04f));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        // ---- Job helpers and checks ----

        [Fact]
        public void CoroutineWaitsForAScheduledJobWhoseHandleIsValid()
        {
            var output = new NativeArray<int>(1, Allocator.Persistent);
            try
            {
                JobHandle handle = default;
                int seen = 0;
                // A local iterator, so it can capture output and write handle and seen back to the
                // test.
                IEnumerator Routine()
                {
                    handle = new FillJob { output = output }.Schedule();
                    // The coroutine is suspended until the job finishes. Complete is then called
                    // before output is read on the main thread.
                    yield return new WaitForJobHandle(handle);
                    handle.Complete();
                    seen = output[0];
                }
                StandInHost.Run(Routine());
                Assert.Equal(42, seen);
                // A handle returned by Schedule still reads valid after completion; only default
                // reads invalid.
                Assert.True(handle.IsValid());
                Assert.False(default(JobHandle).IsValid());
            }
            finally
            {
                output.Dispose();
            }
        }

        [Fact]
        public void CombinedHandlesAreValidAndJobVerifyTellsBurstableTypes()
        {
            var output = new NativeArray<int>(1, Allocator.Persistent);
            var handles = new NativeList<JobHandle>(Allocator.Persistent);
            try
            {
                handles.Add(new FillJob { output = output }.Schedule());
                handles.Add(new BurstedJob().Schedule());
                // Combining a list that holds both a managed-scheduled and a Burst job handle
                // yields a valid handle.
                Assert.True(JobHandleExtensions.CombineDependenciesFast(handles).IsValid());
            }
            finally
            {
                handles.Dispose();
                output.Dispose();
            }

            Assert.True(JobVerify.IsTypeBurstable(typeof(FillJob)));
            // The BurstVerifiable tag counts even when the type reaches it only through another
            // interface.
            Assert.True(JobVerify.IsTypeBurstable(typeof(CustomJob))); // tag on a base interface
            Assert.False(JobVerify.IsTypeBurstable(typeof(Plain)));
            // Explicitly marked means carrying either BurstCompile or NotBursted. An untagged IJob
            // counts as burstable but not as explicitly marked.
            Assert.True(JobVerify.IsExplicitlyMarkedForBurst(typeof(BurstedJob)));
            Assert.True(JobVerify.IsExplicitlyMarkedForBurst(typeof(ManagedOnly)));
            Assert.False(JobVerify.IsExplicitlyMarkedForBurst(typeof(FillJob)));
        }

        [Fact]
        public void JobAssertThrowsAndLogsItsMessage()
        {
            JobAssert.IsTrue(true);
            JobAssert.IsFalse(false);
            // The forms without a message throw JobAssertException. They run outside the log
            // capture below, so whether they log is not checked.
            Assert.Throws<JobAssertException>(() => JobAssert.IsTrue(false));
            Assert.Throws<JobAssertException>(() => JobAssert.IsFalse(true));
            Assert.Throws<JobAssertException>(() => JobAssert.Fail());
            var errors = Logs(LogType.Error, () =>
            {
                JobAssert.IsTrue(true, "quiet");
                JobAssert.IsFalse(false, "quiet");
                Assert.Throws<JobAssertException>(() => JobAssert.IsTrue(false, "hp < 0"));
                Assert.Throws<JobAssertException>(() => JobAssert.IsFalse(true, "dead"));
                Assert.Throws<JobAssertException>(() => JobAssert.Fail("never"));
            });
            // Passing assertions log nothing. Each failing assertion with a message logs exactly
            // one error: "Assertion Failure!" followed by the message on the next line.
            Assert.Equal(new[] { "Assertion Failure!\nhp < 0", "Assertion Failure!\ndead", "Assertion Failure!\nnever" }, errors);
        }

        [Fact]
        public void VerifyUtilThrowsOnBadArgumentsAndTellsJobsApart()
        {
            var e = Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyArgPositive(0f, "Move", "speed"));
            // The message joins the method name and the argument name in a fixed pattern.
            Assert.Equal("Move - Argument speed must be positive!", e.Message);
            VerifyUtil.VerifyArgPositive(float.NaN, "Move", "speed"); // NaN passes, as documented
            Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyArgNotNegative(-0.5f, "M", "a"));
            VerifyUtil.VerifyArgNotNegative(0f, "M", "a");
            // For a float2, every component must be positive, so a single zero fails.
            Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyArgPositive(new float2(1, 0), "M", "a"));
            Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyLayerMask(0, "M"));
            // Valid layers are 0 through 31 inclusive.
            VerifyUtil.VerifyLayer(0, "M");
            VerifyUtil.VerifyLayer(31, "M");
            Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyLayer(32, "M"));
            Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyLayer(-1, "M"));
            // An uncreated default NativeArray is reported as a null-argument error, not a plain
            // argument error.
            Assert.Throws<ArgumentNullException>(() => VerifyUtil.VerifyArgsIsCreated(default(NativeArray<int>), "M", "arr"));

            var errors = Logs(LogType.Error, () =>
            {
                Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyLayerBurst(32, "ray layer"));
                Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyArgPositiveBurst(new float2(0, 1)));
                VerifyUtil.VerifyLayerMaskBurst(1, "never logged");
            });
            // Of the Burst variants, only the layer check logs its message as an error before
            // throwing. The positive check throws without logging, and a nonzero mask passes.
            Assert.Equal(new[] { "ray layer" }, errors);

            var a = new NativeArray<int>(2, Allocator.Persistent);
            var b = new NativeArray<int>(3, Allocator.Persistent);
            try
            {
                VerifyUtil.VerifyArgsIsCreated(a, "M", "a");
                // The lengths are 2 and 3, so the same-length check throws.
                Assert.Throws<ArgumentException>(() => VerifyUtil.VerifyArgsSameLength(a, b, "M", "a", "b"));

                // On the main thread, VerifyInJob throws and VerifyNotInJob passes; the job below
                // reverses both.
                Assert.Throws<InvalidOperationException>(() => VerifyUtil.VerifyInJob());
                VerifyUtil.VerifyNotInJob();
                // Complete is called at once so the flags can be read straight afterwards.
                new InJobChecks { flags = a }.Schedule().Complete();
                Assert.Equal(1, a[0]); // VerifyInJob passed inside
                Assert.Equal(1, a[1]); // VerifyNotInJob threw inside
            }
            finally
            {
                a.Dispose();
                b.Dispose();
            }
        }

        /// <summary>
        /// Completes the task after the given number of frames; it runs as a coroutine on the
        /// Completer.
        /// </summary>
        private static IEnumerator CompleteAfterFrames(TaskCompletionSource<bool> source, int frames)
        {
            for (int i = 0; i < frames; i++) yield return null;
            source.SetResult(true);
        }

        private static IEnumerator WaitThen(Task task, Action after)
        {
            yield return new WaitForTask(task);
            after();
        }

        [Fact]
        public void WaitForTaskHoldsUntilDoneAndPassesAFaultToTheCoroutine()
        {
            var source = new TaskCompletionSource<bool>();
            var completer = new GameObject("TaskCompleter").AddComponent<Completer>();
            try
            {
                // The task completes on a separate object's coroutine, on frames that StandInHost
                // advances while Run is driving WaitThen.
                completer.StartCoroutine(CompleteAfterFrames(source, 3));
                int start = StandInHost.frameCount, held = -1;
                // held records how many frames passed before WaitThen resumed, or -2 if it resumed
                // before the task finished. The three frames of CompleteAfterFrames give 3.
                StandInHost.Run(WaitThen(source.Task, () => held = source.Task.IsCompleted ? StandInHost.frameCount - start : -2));
                Assert.Equal(3, held);

                var cancelled = new TaskCompletionSource<bool>();
                cancelled.SetCanceled();
                bool resumed = false;
                // A cancelled task counts as done and lets the coroutine resume normally.
                StandInHost.Run(WaitThen(cancelled.Task, () => resumed = true));
                Assert.True(resumed);

                resumed = false;
                var logged = Logs(LogType.Exception, () =>
                {
                    // A faulted task rethrows its exception out of Run, and the after action never
                    // runs. Exactly one exception-level log carrying the message is raised.
                    var e = Assert.Throws<InvalidOperationException>(() =>
                        StandInHost.Run(WaitThen(Task.FromException(new InvalidOperationException("boom")), () => resumed = true)));
                    Assert.Equal("boom", e.Message);
                });
                Assert.False(resumed);
                Assert.Single(logged);
                Assert.Contains("boom", logged[0]);
            }
            finally
            {
                // Deactivating the object stops the completer's coroutine, so it cannot fire
                // during later tests.
                completer.gameObject.SetActive(false);
            }
        }
    }
}
