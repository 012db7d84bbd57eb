using MiroNor.Authorization.Droid.Fragments;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common.Droid.Models;

namespace MiroNor.Authorization.Droid.Extensions
{
	/// <summary>
	/// The drawer items of the authorization screens.
	/// </summary>
	public static class NavigationMenuItemExtensions
	{
		/// <summary>
		/// Gets the drawer item of the account screen (user, domain, times; sign out).
		/// </summary>
		public static NavMenuItem GetAccountMenuItem(int groupId, int itemId, int order)
		{
			// The screen is named by its fragment type. The title and icon come from the shared
			// Strings and drawable resources.
			return new NavMenuItem(typeof(AccountFragment), groupId, itemId, order, Strings.Account, Resource.Drawable.ic_account, true);
		}
	}
}
