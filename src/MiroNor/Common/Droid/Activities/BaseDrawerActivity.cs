/*
 * Hosts a toolbar, a navigation drawer and one fragment container, and switches fragments when
 * drawer menu items are picked. CreateView runs from OnCreate and builds the menu from
 * NavMenuItems, so a subclass must set NavMenuItems before base.OnCreate runs. A picked item is
 * handled only after the drawer settles to idle, behind the loading overlay. Each menu item gets
 * one cached fragment. The settings manager persists the last navigated item id and a crash flag,
 * which together choose the first screen on the next start.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.Navigation;
using Java.Lang;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Configuration;
using MiroNor.Common.Droid.Guard;
using MiroNor.Common.Droid.Models;
using MiroNor.Common.Extensions;
using MiroNor.Common.Overlays;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace MiroNor.Common.Droid.Activities
{
  [Activity]
  public abstract class BaseDrawerActivity: AppCompatActivity
  {
    #region Const
    /// <summary>
    /// Both keys are built from typeof(BaseDrawerActivity), not the runtime type, so every subclass
    /// reads and writes the same two settings entries.
    /// </summary>
    private readonly string _storagekeyForLastNavigatedItem = $"{typeof(BaseDrawerActivity).FullName}.LastNavigatedItem";
    private readonly string _storagekeyForIsPreviousLaunchCrashed = $"{typeof(BaseDrawerActivity).FullName}.IsPreviousLaunchCrashed";
    #endregion Const

    #region Fields
    private readonly ISettingsManager _settingsManager;
    private readonly ICanGuardFragment _fragmentGuard;
    /// <summary>
    /// Maps each menu item to its single fragment, filled lazily by GetFragmentFor;
    /// GetNavMenuItemFor searches it in reverse.
    /// </summary>
    private readonly ConcurrentDictionary<NavMenuItem, Fragment> _fragments = new ConcurrentDictionary<NavMenuItem, Fragment>();
    private readonly IPermissionManager _permissionManager;

    private DrawerLayout _drawerLayout;
    private Toolbar _toolbar;
    private NavigationView _navigationView;
    private TextView _toolbarTitle;
    private ActionBarDrawerToggle _drawerToggle;
    #endregion Fields


    #region Properties
    public IEnumerable<NavMenuItem> NavMenuItems { get; set; }

    /// <summary>
    /// With no settings manager the getter yields null and the setter does nothing; otherwise the
    /// first read stores null under the key.
    /// </summary>
    private int? LastNavigatedItem
    {
      get => _settingsManager?.GetOrAdd(_storagekeyForLastNavigatedItem, k => (int?) null);
      set => _settingsManager?.AddOrUpdate(_storagekeyForLastNavigatedItem, value, (k, oldVal) => value);
    }
    private bool? IsPreviousLaunchCrashed
    {
      get => _settingsManager?.GetOrAdd<bool?>(_storagekeyForIsPreviousLaunchCrashed, k => (bool?) null);
      set => _settingsManager?.AddOrUpdate(_storagekeyForIsPreviousLaunchCrashed, value, (k, oldVal) => value);
    }
    #endregion Properties


    protected BaseDrawerActivity([CanBeNull]ISettingsManager settingsManager, [CanBeNull]ICanGuardFragment fragmentGuard)
        : this(null, settingsManager, fragmentGuard)
    {
    }

    protected BaseDrawerActivity([CanBeNull] IPermissionManager permissionManager, [CanBeNull]ISettingsManager settingsManager, [CanBeNull]ICanGuardFragment fragmentGuard)
    {
      _settingsManager = settingsManager;
      _fragmentGuard = fragmentGuard;
      _permissionManager = permissionManager;
    }

    /// <summary>
    /// Passes nulls, so there is no persistence, no fragment guarding and no permission requests.
    /// </summary>
    protected BaseDrawerActivity() : this((ISettingsManager)null, (ICanGuardFragment)null)
    {
    }
    

    #region Methods
    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      CreateView();
    }

    /// <summary>
    /// This nested type shadows the AndroidX class of the same name, so _drawerToggle is this
    /// subclass and can hold deferred work.
    /// </summary>
    private class ActionBarDrawerToggle: AndroidX.AppCompat.App.ActionBarDrawerToggle
    {
      private readonly Activity _activity;
      private readonly InputMethodManager _inputMethodManager;
      private Runnable _runnable;

      /// <summary>
      /// Runtime wrapper constructor; it leaves _activity and _inputMethodManager null.
      /// </summary>
      public ActionBarDrawerToggle(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
      {
      }

      public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) 
          : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
      {
        _activity = activity;
        _inputMethodManager = (InputMethodManager)_activity.GetSystemService(InputMethodService);
      }

      public override void OnDrawerOpened(View drawerView)
      {
        // Focus moves to the drawer and the soft keyboard is hidden before the base handler runs;
        // the options menu is then invalidated so it is rebuilt for the open state.
        drawerView.RequestFocus();

        _inputMethodManager.HideSoftInputFromWindow(drawerView.WindowToken, HideSoftInputFlags.NotAlways);

        base.OnDrawerOpened(drawerView);
        _activity?.InvalidateOptionsMenu();
      }

      public override void OnDrawerClosed(View drawerView)
      {
        base.OnDrawerClosed(drawerView);
        _activity?.InvalidateOptionsMenu();
      }

      public override void OnDrawerStateChanged(int newState)
      {
        base.OnDrawerStateChanged(newState);

        // A pending runnable runs once, at the first change to idle, and is then cleared so a
        // later idle change does not repeat it.
        if (_runnable != null && newState == DrawerLayout.StateIdle)
        {
          _runnable.Run();
          _runnable = null;
        }
      }

      public void RunWhenIdle(Runnable runnable)
      {
        // Overwrites any pending runnable, so only the latest selection runs when the drawer
        // settles.
        _runnable = runnable;
      }
    }

    public override void OnBackPressed()
    {
      // Captures the top non-null fragment before popping so it can be removed afterwards. When
      // there is nothing to pop, the default back behaviour runs instead.
      LoadingOverlay.Current.ShowFor(() => RunOnUiThread(() =>
      {
        var fragmentManager = SupportFragmentManager;

        var currentFragment = fragmentManager.Fragments
          .LastOrDefault(f => f != null);

        if (!fragmentManager.PopBackStackImmediate())
        {
          base.OnBackPressed();
          return;
        }

        // FindFragmentById is given the captured fragment's container id, so removal happens only
        // while some fragment is still in that container.
        if (currentFragment != null && fragmentManager.FindFragmentById(currentFragment.Id) != null)
        {
          fragmentManager.BeginTransaction().Remove(currentFragment).Commit();
        }

        // Tests both Start and Left gravity bits but closes by Left.
        if (_drawerLayout.IsDrawerOpen((int)GravityFlags.Start | (int)GravityFlags.Left))
          _drawerLayout.CloseDrawer((int)GravityFlags.Left);

        // Re-checks the menu item that belongs to the fragment now on top.
        SetCheckedPreviousMenuItemIfExist();
      }));
    }

    public override void AddContentView(View view, ViewGroup.LayoutParams @params)
    {
      // Views added this way go into the fragment container, and the layout params are ignored; if
      // that container is not found the view is dropped.
      var frame = (ViewGroup)FindViewById<FrameLayout>(Resource.Id.FragmentContent);
      frame?.AddView(view);
    }

    public void NavigateTo(Fragment fragment)
    {
      if (fragment.IsVisible)
        return;

      // Pushes a back stack entry unless the fragment is already the top fragment.
      var addToBackStack = !IsNavigateToLastFragment(fragment);

      Navigate(fragment, addToBackStack);
    }

    public void NavigateWithoutHistoryTo(Fragment fragment)
    {
      if (fragment.IsVisible)
        return;

      Navigate(fragment, false);
    }

    public void ClearNavigationStack()
    {
      // Removes every attached fragment in one transaction; back stack entries are not popped.
      var fragments = (SupportFragmentManager.Fragments ?? Enumerable.Empty<Fragment>()).Where(fragment => fragment != null).ToList();

      if (fragments.Count <= 0)
        return;

      var transaction = SupportFragmentManager.BeginTransaction();
      fragments.ForEach(fragment => transaction.Remove(fragment));
      transaction.Commit();
    }

    protected override void OnResume()
    {
      base.OnResume();
      // Asks for all permissions on every resume; the returned task is passed to Touch rather than
      // awaited.
      _permissionManager?.TryGrantAll(CancellationToken.None)
        .Touch();
    }

    protected override void OnTitleChanged(ICharSequence title, Color color)
    {
      // The built-in title is hidden in CreateView, so titles go to the custom toolbar TextView
      // and the color argument is unused.
      _toolbarTitle?.SetText(title, TextView.BufferType.Normal);
    }

    #region Non-public members
    private Fragment GetFragmentFor(NavMenuItem item)
    {
      var fragment = _fragments.GetOrAdd(item, i =>
      {
        // Instantiates by the Java class name of the item's Destination type and wraps the result
        // through the guard when one is set.
        var f = Fragment.Instantiate(ApplicationContext, Class.FromType(i.Destination).Name);
        return _fragmentGuard == null ? f : _fragmentGuard.GuardIfNeed(i.Title, f);
      });

      // Activates every cached fragment that implements ICanActivateGuard, not just the one
      // returned.
      _fragments.Values.ForEach(f => (f as ICanActivateGuard)?.Activate());

      return fragment;
    }

    private NavMenuItem GetNavMenuItemFor(Fragment fragment)
    {
      // Returns null when no cached fragment matches, including when fragment is null.
      return _fragments.FirstOrDefault(kpv => kpv.Value == fragment).Key;
    }

    private void CreateView()
    {
      SetContentView(Resource.Layout.BaseDrawerView);

      if (_toolbar == null)
      {
        _toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
      }
      // The toolbar must be the support action bar before SupportActionBar is used below.
      SetSupportActionBar(_toolbar);

      if (_toolbarTitle == null)
      {
        _toolbarTitle = FindViewById<TextView>(Resource.Id.ToolbarTitle);
      }

      SupportActionBar.SetHomeButtonEnabled(true);
      SupportActionBar.SetDisplayHomeAsUpEnabled(true);
      SupportActionBar.SetDisplayShowTitleEnabled(false);

      _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.DrawerLayout);
      _drawerToggle = new ActionBarDrawerToggle(this, _drawerLayout, _toolbar, Resource.String.OpenDrawer, Resource.String.CloseDrawer);

      _drawerLayout.AddDrawerListener(_drawerToggle);
      // SyncState aligns the toggle icon with the drawer's current open or closed state.
      _drawerToggle.SyncState();

      _navigationView = FindViewById<NavigationView>(Resource.Id.NavigationView);
      _navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;

      // The layout's menu is cleared and replaced only when NavMenuItems has entries; otherwise it
      // is kept as defined.
      if (NavMenuItems != null && NavMenuItems.Any())
      {
        var menu = _navigationView.Menu;
        menu.Clear();

        foreach (var menuItem in NavMenuItems)
        {
          var item = menu.Add(menuItem.GroupId, menuItem.ItemId, menuItem.Order, menuItem.Title);
          item.SetVisible(menuItem.IsVisible);
          if (menuItem.Icon.HasValue)
            item.SetIcon(menuItem.Icon.Value);
        }
      }

      ShowLastFromBackStackOrInitialFragmentIfAny();
    }

    private bool IsNavigateToLastFragment(Fragment fragment)
    {
      return SupportFragmentManager.Fragments.LastOrDefault(f => f != null) == fragment;
    }

    private void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
    {
      // The work is deferred until CloseDrawers below brings the drawer to idle. The item is then
      // matched by id; ids not in NavMenuItems are ignored. Action items run their Action and are
      // never stored as the last item.
      _drawerToggle.RunWhenIdle(new Runnable(() => LoadingOverlay.Current.ShowFor(() =>
      {
        var menuItem = NavMenuItems.FirstOrDefault(m => m.ItemId == e.MenuItem.ItemId);
        if (menuItem == null)
          return;

        SetCheckedMenuItem(e.MenuItem);

        RunOnUiThread(() =>
        {
          if (menuItem.Action != null)
          {
            menuItem.Action();
            return;
          }

          NavigateTo(GetFragmentFor(menuItem));

          // Only items not excluded from history become the screen restored on the next start.
          if(!menuItem.IsExcludedFromHistory)
            LastNavigatedItem = menuItem.ItemId;
        });
      })));

      _drawerLayout.CloseDrawers();
    }

    private void Navigate(Fragment fragment, bool addToBackStack = true)
    {
      // A fragment already held by the manager is not added again.
      if (SupportFragmentManager.Fragments != null && SupportFragmentManager.Fragments.Contains(fragment))
        return;

      var transaction = SupportFragmentManager.BeginTransaction();

      // Without a back stack push the content is simply replaced. Otherwise a hidden fragment is
      // also shown, and the back stack entry is named by the fragment's Java class name.
      if (SupportFragmentManager.BackStackEntryCount > 0 && !addToBackStack)
      {
        var lastFragment = SupportFragmentManager.Fragments.LastOrDefault(f => f != null);

        transaction = transaction.Replace(Resource.Id.FragmentContent, fragment);
      }
      else
      {
        transaction = transaction.Replace(Resource.Id.FragmentContent, fragment);

        if (fragment.IsHidden)
        {
          transaction = transaction.Show(fragment);
        }

        if (addToBackStack)
        {
          transaction = transaction.AddToBackStack(fragment.Class.Name);
        }
      }

      transaction.Commit();
    }   

    private void ShowLastFromBackStackOrInitialFragmentIfAny()
    {
      // With back stack entries, for example after a restore, the top fragment is shown; if none
      // is found nothing else happens.
      if (SupportFragmentManager.BackStackEntryCount > 0)
      {
        var lastFragment = SupportFragmentManager.Fragments.LastOrDefault(f => f != null);
        if (lastFragment != null)
        {
          SupportFragmentManager.BeginTransaction().Show(lastFragment).Commit();
          return;
        }
      }
      else if(NavMenuItems != null)
      {
        NavMenuItem fallbackNavMenuItem = null;

        // After a crash the first visible, non-action item marked IsFallback is used, and the flag
        // is reset so later starts use the stored item again.
        if (IsPreviousLaunchCrashed == true)
        {
          fallbackNavMenuItem = NavMenuItems
            .FirstOrDefault(i => i.IsVisible
                                 && i.Action == null
                                 && i.IsFallback);

          IsPreviousLaunchCrashed = false;
        }
        else
        {
          var lastNavMenuItemId = LastNavigatedItem;
          fallbackNavMenuItem = lastNavMenuItemId == null ? null : NavMenuItems
            .FirstOrDefault(i => i.IsVisible
                                 && i.Action == null
                                 && i.ItemId == lastNavMenuItemId);
        }

        // Example: the stored id is 5, but item 5 is now hidden. The lookup yields null, so the
        // first visible item without an Action is used.
        fallbackNavMenuItem = fallbackNavMenuItem ??
                              NavMenuItems
                                .FirstOrDefault(i => i.IsVisible
                                                     && i.Action == null);

        if (fallbackNavMenuItem == null)
          return;

        SetCheckedMenuItem(_navigationView.Menu.FindItem(fallbackNavMenuItem.ItemId));

        // Opened without history, so Back from the first screen falls through to the default back
        // behaviour.
        NavigateWithoutHistoryTo(GetFragmentFor(fallbackNavMenuItem));
      }
    }

    private void SetCheckedMenuItem(IMenuItem menuItem)
    {
      if (menuItem == null)
        return;

      var menu = _navigationView.Menu;

      // Every other item is unchecked, and the target is made checkable, because items added with
      // Menu.Add are not checkable by default. All of these changes are posted through
      // RunOnUiThread.
      for (var i = 0; i < menu.Size(); i++)
      {
        var mItem = menu.GetItem(i);

        if (mItem.ItemId != menuItem.ItemId)
          RunOnUiThread(() => mItem.SetChecked(false));
      }

      RunOnUiThread(() =>
      {
        menuItem.SetCheckable(true);
        menuItem.SetChecked(true);
      });
    }

    private void SetCheckedPreviousMenuItemIfExist()
    {
      // Fragments that are not in the cache have no menu item, so the checked item is left
      // unchanged for them.
      var currentFragment = SupportFragmentManager.Fragments?.LastOrDefault(f => f != null);
      var previousMenuItem = GetNavMenuItemFor(currentFragment);

      if (previousMenuItem != null)
        SetCheckedMenuItem(_navigationView.Menu.FindItem(previousMenuItem.ItemId));
    }
    #endregion Non-public members
    #endregion Methods
  }
}
