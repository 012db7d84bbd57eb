/*
 * Checks UserInfo building and SimpleUserFilter. Built users resolve lazy fields only once and
 * fill in defaults. A filter chains predicates over user name, first name, addresses and typed
 * parameters. It serializes to XML through a caller-supplied expression writer and is rebuilt with
 * a matching reader. The two fixture users differ in first name, address kind and level, so each
 * predicate picks one, both or neither.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Parameters;
using MiroNor.Common.Primitives;
using MiroNor.Common.Scripting.Expressions;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class UserFilterTests
    {
        /// <summary>
        /// The first user has an email address ending in ".org" and level 3; the second has a phone
        /// address and level 1.
        /// </summary>
        private static readonly IUserInfo[] Users =
        {
            UserInfo.Build(Guid.NewGuid(), "bob", Domain.New("acme"), firstName: "Bob",
                addresses: new[] { Address.New("mail", "email", "bob@acme.org") },
                parameters: new IParameter[] { Parameter.New(ValueTypes.Int32, "level", 3) }),
            UserInfo.Build(Guid.NewGuid(), "ann", Domain.New("acme"), firstName: "Ann",
                addresses: new[] { Address.New("desk", "phone", "123") },
                parameters: new IParameter[] { Parameter.New(ValueTypes.Int32, "level", 1) }),
        };

        /// <summary>
        /// Passing users are joined in input order, and the result is empty when none pass.
        /// </summary>
        private static string Names(IUserFilter filter) => string.Join(",", filter.GetFilteredUsers(Users).Select(u => u.UserName));

        [Fact]
        public void BuiltUserLoadsLazilyAndExtends()
        {
            // The counter records how often the last-name getter runs.
            var calls = 0;
            var user = UserInfo.Build(Guid.NewGuid(), "bob", Domain.New("acme"), firstName: "Bob",
                getLastName: () => { calls++; return "Builder"; }, roles: new[] { Role.New("admin") },
                domains: new[] { Domain.New("other") });

            Assert.Equal(0, calls);
            Assert.Equal("Builder", user.LastName);
            Assert.Equal("Builder", user.LastName);
            // The getter runs only on first read, and the value is cached for the second.
            Assert.Equal(1, calls);
            Assert.Equal("", user.MiddleName);
            Assert.Equal("en", user.Language);
            // Extra domains come before the user's own domain.
            Assert.Equal(new[] { "other", "acme" }, user.AllowedDomains.Select(d => d.Name));
            Assert.Equal("admin", user.Roles.Single().Name);
            // The display name is "Last, First" and the full name is "First Last".
            Assert.Equal("Builder, Bob", user.GetDisplayName());
            Assert.Equal("Bob Builder", user.GetFullName());

            var partial = new UserInfo("ann") { FirstName = "Ann" };
            // Extend only fills fields still unset, so the FirstName already set is kept.
            var extended = partial.Extend(getFirstName: () => "Other", getLastName: () => "Smith");
            Assert.Equal("Ann", extended.FirstName);
            Assert.Equal("Smith", extended.LastName);
        }

        [Fact]
        public void SimpleUserFilterSelectsUsers()
        {
            Assert.Equal("bob,ann", Names(SimpleUserFilter.All));
            Assert.True(SimpleUserFilter.All.IsNullOrEmpty());
            Assert.Equal("bob", Names(SimpleUserFilter.All.WhereFirstName(n => n.StartsWith("B"))));
            // The lambda's parameter name selects the address kind or parameter name;
            // WhereAddress(email => …) only sees "email" addresses.
            Assert.Equal("bob", Names(SimpleUserFilter.All.WhereAddress(email => email.EndsWith(".org"))));
            Assert.Equal("ann", Names(SimpleUserFilter.All.WhereAddress(phone => true)));
            Assert.Equal("bob,ann", Names(SimpleUserFilter.All.WhereParameter<int>(level => level > 0)));
            // Chained criteria must all hold, so the user-name match is dropped by the level test.
            Assert.Equal("", Names(SimpleUserFilter.All.WhereUserName(n => n == "ann").WhereParameter<int>(level => level > 2)));
            // A parameter name no user has matches nobody, even with a predicate that always
            // returns true.
            Assert.Equal("", Names(SimpleUserFilter.All.WhereParameter<int>(unknown => true)));

            var byName = SimpleUserFilter.All.WhereFirstName(n => true);
            // Setting the same criterion a second time throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => byName.WhereFirstName(n => false));
        }

        [Fact]
        public void UserFilterRoundTripsThroughXml()
        {
            var filter = SimpleUserFilter.All.WhereFirstName(n => n.StartsWith("A")).WhereAddress(phone => true);

            // The writer gets each expression, and here tells the first-name one apart by
            // reference.
            var xml = filter.Serialize(e => new XElement("expr", ReferenceEquals(e, filter.FirstNameFilter) ? "firstA" : "any"));
            Assert.Equal("firstA", (string)xml.Element("firstName"));
            Assert.Equal("phone", (string)xml.Element("addresses").Element("address").Attribute("key"));
            Assert.Empty(xml.Element("parameters").Elements());

            // The reader must accept null, which stands for an absent criterion.
            var back = xml.Deserialize(e => e == null ? null
                : e.Value == "firstA" ? new FunctionExpression<string, bool>(n => n.StartsWith("A"))
                : new FunctionExpression<string, bool>(v => true));
            Assert.Equal("ann", Names(back));
            // An element that is not a filter yields null.
            Assert.Null(new XElement("other").Deserialize(e => null));
        }
    }
}
