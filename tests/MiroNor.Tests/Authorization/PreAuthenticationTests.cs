/*
 * Tests the internal ADAL pre-authentication policy by building concrete subclasses of its
 * abstract PreAuthentication and AdalConfiguration types at run time with Reflection.Emit.
 * AdalPolicy emits both types once, lazily, into a dynamic assembly marked with
 * IgnoresAccessChecksToAttribute for the policy's assembly. The configuration subclass routes
 * GetTokenByCredentials to the static GetToken, which counts calls in TokenRequests; Create
 * instantiates the emitted policy. TokenRequests is static and shared, so each test zeroes it
 * before counting, and the collection attribute keeps these tests from running in parallel with
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Authorization
{
    /// <summary>004's ADAL pre-authentication policy, with the token source the platform would give it.</summary>
    [Collection(RuntimeCollection.Name)]
    public class PreAuthenticationTests
    {
        /// <summary>
        /// Key of the ADAL entry in the metadata dictionaries handed to the policy.
        /// </summary>
        private const string Adal = "ADAL";

        /// <summary>
        /// A real sign-in sets the policies from the settings; as they name PreAuthentication
        /// without ADAL metadata, the registered policy must stay unset and ask for no token.
        /// </summary>
        [Fact]
        public async Task TheAdalPolicyStaysDormantWhenTheSettingsCarryNoAdalMetadata()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            // Zeroed after start-up and before the policy exists, so only requests made by this
            // policy are counted.
            AdalPolicy.TokenRequests = 0;
            var policy = AdalPolicy.Create(app.Get<IWebApiClient>(), app.Get<IBackgroundThread>(), app.Get<ISettingsManager>());
            app.Get<IPolicyManager>().Register(policy);

            Assert.True(await app.Service.SignInAsync(servers.SignInName("alice@acme")).WaitAsync(AuthApp.Wait)); // sets the policies

            Assert.Equal("[\"PreAuthentication\"]", app.Settings.Policies); // named by the settings, without metadata
            // With no ADAL entry in the metadata the policy reports itself not set.
            Assert.False(await policy.IsSet(new Dictionary<string, string>()));
            Assert.Equal(0, AdalPolicy.TokenRequests);
        }

        /// <summary>
        /// Drives the policy directly: the first TrySet fetches a token; a second one with an equal
        /// but separate dictionary and another user fetches none; a changed tenant fetches again.
        /// So a token is kept per configuration content, not per dictionary instance or per user.
        /// </summary>
        [Fact]
        public async Task SettingTheSameAdalConfigurationAgainKeepsItsToken()
        {
            AdalPolicy.TokenRequests = 0;
            var configuration = new MiroNor.Common.Configuration.Configuration();
            // One Configuration object is passed in all three configuration positions, and the
            // in-memory store keeps these settings out of SQLite.
            var settings = new SettingsManager(configuration, configuration, configuration, new InMemoryDataStore());
            settings.AddOrUpdate("Attempt.SignIn.Username", "alice", (k, v) => "alice"); // a new user signs in: explicit login, no token cache
            var policy = AdalPolicy.Create(new WebApiClient(), new BackgroundThread(), settings);
            var metadata = new Dictionary<string, string> { [Adal] = "{\"TenantId\":\"t1\",\"ClientId\":\"c1\",\"Resource\":\"r1\"}" };

            Assert.True(await policy.TrySet(metadata).WaitAsync(AuthApp.Wait));
            Assert.Equal(1, AdalPolicy.TokenRequests);

            settings.AddOrUpdate("Attempt.SignIn.Username", "bob", (k, v) => "bob");
            // A copy, so a match must come from the content and not from the reference.
            Assert.True(await policy.TrySet(new Dictionary<string, string>(metadata)).WaitAsync(AuthApp.Wait)); // same configuration
            Assert.Equal(1, AdalPolicy.TokenRequests);

            // Only the tenant changes, t1 to t2, which counts as a new configuration:
            // TokenRequests goes from 1 to 2.
            metadata[Adal] = metadata[Adal].Replace("t1", "t2");
            Assert.True(await policy.TrySet(metadata).WaitAsync(AuthApp.Wait)); // another tenant: a new token
            Assert.Equal(2, AdalPolicy.TokenRequests);
        }
    }

    /// <summary>
    /// Builds what 004 leaves to the platform (its PreAuthentication and AdalConfiguration are internal and abstract): a
    /// PreAuthentication whose AdalConfiguration gets its token from <see cref="GetToken" /> instead of the ADAL login UI.
    /// </summary>
    public static class AdalPolicy
    {
        /// <summary>
        /// Counts GetToken calls from every emitted policy; Interlocked keeps the count exact if
        /// tokens are fetched on background threads.
        /// </summary>
        public static int TokenRequests;

        /// <summary>
        /// Lazy, so the dynamic assembly and its two types are emitted once per process however
        /// many policies are created; Lazy's default mode is thread-safe.
        /// </summary>
        private static readonly Lazy<Type> PolicyType = new Lazy<Type>(Build);

        /// <summary>
        /// Called by the emitted GetTokenByCredentials override with that method's first argument;
        /// returns a fixed token at once.
        /// </summary>
        public static Task<string> GetToken(object authenticationContext)
        {
            Interlocked.Increment(ref TokenRequests);
            return Task.FromResult("adal-token");
        }

        /// <summary>
        /// The arguments must match the emitted constructor's parameters in order: client, thread,
        /// settings, then Logging.Null as the logger.
        /// </summary>
        public static IPolicy Create(IWebApiClient client, IBackgroundThread thread, ISettingsManager settings) =>
            (IPolicy)Activator.CreateInstance(PolicyType.Value, client, thread, settings, Logging.Null);

        /// <summary>
        /// Loads both internal types by name, throwing if either is missing. TestAdalConfiguration
        /// is emitted and created first because the policy's override calls its constructor; then
        /// TestPreAuthentication is built and returned.
        /// </summary>
        private static Type Build()
        {
            var mironor = typeof(IPolicy).Assembly;
            var preAuthentication = mironor.GetType("MiroNor.Authorization.Portable.Policies.PreAuthentication", true);
            var adalConfiguration = mironor.GetType("MiroNor.Authorization.Portable.Policies.AdalConfiguration", true);
            var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("AdalPolicies"), AssemblyBuilderAccess.Run);
            // The runtime reads this attribute to let the emitted types derive from the named
            // assembly's internal classes and reach their non-public members.
            assembly.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }), new object[] { mironor.GetName().Name }));
            var module = assembly.DefineDynamicModule("AdalPolicies");

            var configuration = module.DefineType("TestAdalConfiguration", TypeAttributes.Public | TypeAttributes.Sealed, adalConfiguration);
            var configurationCtor = DefineBaseConstructor(configuration, adalConfiguration, typeof(string), typeof(string), typeof(string), typeof(ILogging));
            // Loads the first argument and calls GetToken; Override appends the ret, so the task
            // from GetToken is returned as is.
            Override(configuration, adalConfiguration.GetMethod("GetTokenByCredentials", BindingFlags.NonPublic | BindingFlags.Instance), il =>
            {
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Call, typeof(AdalPolicy).GetMethod(nameof(GetToken)));
            });
            configuration.CreateType();

            var policy = module.DefineType("TestPreAuthentication", TypeAttributes.Public | TypeAttributes.Sealed, preAuthentication);
            // Same four-part signature that Create passes to Activator.CreateInstance.
            DefineBaseConstructor(policy, preAuthentication, typeof(IWebApiClient), typeof(IBackgroundThread), typeof(ISettingsManager), typeof(ILogging));
            // NewAdalConfiguration's three arguments plus the base's non-public Logging field
            // become the four arguments of TestAdalConfiguration's constructor: string, string,
            // string, ILogging.
            Override(policy, preAuthentication.GetMethod("NewAdalConfiguration", BindingFlags.NonPublic | BindingFlags.Instance), il =>
            {
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldarg_2);
                il.Emit(OpCodes.Ldarg_3);
                // Argument 0 is this, needed to read the Logging field.
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, preAuthentication.GetField("Logging", BindingFlags.NonPublic | BindingFlags.Instance));
                il.Emit(OpCodes.Newobj, configurationCtor);
            });
            return policy.CreateType();
        }

        /// <summary>
        /// Emits a public constructor that loads this and each parameter and calls the base's
        /// non-public constructor of the same signature. The loop runs to Length inclusive because
        /// argument 0 is this: for four parameters it emits Ldarg 0 to 4.
        /// </summary>
        private static ConstructorBuilder DefineBaseConstructor(TypeBuilder type, Type baseType, params Type[] parameters)
        {
            var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters);
            var il = ctor.GetILGenerator();
            for (short i = 0; i <= parameters.Length; i++)
                il.Emit(OpCodes.Ldarg, i);
            il.Emit(OpCodes.Call, baseType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, parameters, null));
            il.Emit(OpCodes.Ret);
            return ctor;
        }

        /// <summary>
        /// Defines a protected (Family) virtual method with the base method's name, return type and
        /// parameter types, lets body emit its IL, closes it with ret and maps it onto the base
        /// method with DefineMethodOverride.
        /// </summary>
        private static void Override(TypeBuilder type, MethodInfo method, Action<ILGenerator> body)
        {
            var parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
            var builder = type.DefineMethod(method.Name, MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, method.ReturnType, parameters);
            var il = builder.GetILGenerator();
            body(il);
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(builder, method);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Lets the emitted <see cref="MiroNor.Tests.Authorization.AdalPolicy" /> types derive from MiroNor's internal ones.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        /// <summary>
        /// The runtime reads AssemblyName to choose whose access checks are skipped; AllowMultiple
        /// lets an assembly name several.
        /// </summary>
        public IgnoresAccessChecksToAttribute(string assemblyName) => AssemblyName = assemblyName;

        public string AssemblyName { get; }
    }
}
