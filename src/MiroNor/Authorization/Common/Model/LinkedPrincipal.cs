/*
 * Data holder that copies a principal's Id and Name, plus a flag for implicit linking that Create
 * defaults to false.
 */
using System;

namespace MiroNor.Authorization.Common.Model
{
	public class LinkedPrincipal
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public bool IsImplicitlyLinked { get; set; }

		public static LinkedPrincipal Create(IPrincipalInfo principal, bool implicitlyLinked = false)
		{
			return new LinkedPrincipal
			{
				Id = principal.Id,
				Name = principal.Name,
				IsImplicitlyLinked = implicitlyLinked
			};
		}
	}
}
