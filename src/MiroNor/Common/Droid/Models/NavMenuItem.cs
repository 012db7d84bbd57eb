using System;
using Android.Content;
using Android.Views;

namespace MiroNor.Common.Droid.Models
{
    /// <summary>
    /// Describes one navigation menu entry. Each instance targets either a Destination type or an
    /// Action, never both, and the other stays null. All properties are get-only, so they are fixed
    /// at construction.
    /// </summary>
    public class NavMenuItem
    {
        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID indefinidos.
        /// </summary>
        /// <param name="destination">El tipo de actividad o fragmento a presentar.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        /// <exception cref="ArgumentNullException">Lanzada las siguientes condiciones.
        /// 1. <paramref name="destination"/> es <see langword="null" />.</exception>
        public NavMenuItem(Type destination, string title, int? icon = default(int?), bool isVisible = true, bool isFallback = false)
        {
            // A null Icon means no icon, and Title is not checked, so it may be null. GroupId,
            // ItemId and Order stay 0 unless a longer overload sets them.
            Icon = icon;
            Title = title;
            // Only the destination is validated. Every Destination overload chains down to here,
            // so all of them throw on null.
            Destination = destination ?? throw new ArgumentNullException(nameof(destination));
            IsVisible = isVisible;
            IsFallback = isFallback;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu definido.
        /// </summary>
        /// <param name="destination">El tipo de actividad o fragmento a presentar.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        public NavMenuItem(Type destination, int itemId, string title, int? icon = default(int?), bool isVisible = true, bool isFallback = false)
            : this(destination, title, icon, isVisible, isFallback)
        {
            // Overloads are told apart by position, so (type, 5, "Home") binds 5 to itemId.
            ItemId = itemId;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu y ID de grupo definidos.
        /// </summary>
        /// <param name="destination">El tipo de actividad o fragmento a presentar.</param>
        /// <param name="groupId">El id de grupo de menu.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        public NavMenuItem(Type destination, int groupId, int itemId, string title, int? icon = default(int?), bool isVisible = true, bool isFallback = false)
            : this(destination, itemId, title, icon, isVisible, isFallback)
        {
            // This overload runs after the itemId one, so (type, 1, 2, "Home") gives GroupId 1 and
            // ItemId 2.
            GroupId = groupId;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu y ID de grupo definidos y con un orden de aparición.
        /// </summary>
        /// <param name="destination">El tipo de actividad o fragmento a presentar.</param>
        /// <param name="groupId">El id de grupo de menu.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="order">El orden en la que este menú aparecerá en el panel de navegación.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        public NavMenuItem(Type destination, int groupId, int itemId, int order, string title, int? icon, bool isVisible)
            : this(destination, groupId, itemId, title, icon, isVisible, false)
        {
            // isFallback is forced to false here. All seven arguments are required, so a call with
            // exactly seven arguments binds here rather than to the overload below, which would
            // need defaults.
            Order = order;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu y ID de grupo definidos y con un orden de aparición.
        /// </summary>
        /// <param name="destination">El tipo de actividad o fragmento a presentar.</param>
        /// <param name="groupId">El id de grupo de menu.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="order">El orden en la que este menú aparecerá en el panel de navegación.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isExcludedFromHistory">Si se añade un historial de navegación.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        public NavMenuItem(Type destination, int groupId, int itemId, int order, string title, int? icon, bool isVisible = true, bool isExcludedFromHistory = false, bool isFallback = false)
            : this(destination, groupId, itemId, order, title, icon, isVisible)
        {
            // A call with six arguments only matches this overload. With eight arguments, the
            // eighth bool is isExcludedFromHistory.
            IsExcludedFromHistory = isExcludedFromHistory;
            // IsFallback is reassigned because the chained overload already set it to false.
            IsFallback = isFallback;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu indefinido con una <see cref="Action"/> definido.
        /// </summary>
        /// <param name="action">Acción a ejecutar.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        /// <exception cref="ArgumentNullException">Lanzada las siguientes condiciones.
        /// 1. <paramref name="action"/> es <see langword="null" />.</exception>
        public NavMenuItem(Action action, string title, int? icon = default(int?), bool isVisible = true, bool isFallback = false)
        {
            // Defaults match the Destination form: Icon may be null, the ids and Order stay 0, and
            // Destination stays null.
            Icon = icon;
            Title = title;
            // Every Action overload chains down to here, so all of them throw on a null action.
            Action = action ?? throw new ArgumentNullException(nameof(action));
            IsVisible = isVisible;
            IsFallback = isFallback;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu y una <see cref="Action"/> definidos.
        /// </summary>
        /// <param name="action">Acción a ejecutar.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        public NavMenuItem(Action action, int itemId, string title, int? icon, bool isVisible, bool isFallback = false)
            : this(action, title, icon, isVisible, isFallback)
        {
            // Unlike the Destination form, icon and isVisible have no defaults here.
            ItemId = itemId;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu y ID de grupo definidos y con una <see cref="Action"/> definido.
        /// </summary>
        /// <param name="action">Acción a ejecutar.</param>
        /// <param name="groupId">El id de grupo de menu.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        public NavMenuItem(Action action, int groupId, int itemId, string title, int? icon, bool isVisible, bool isFallback = false)
            : this(action, itemId, title, icon, isVisible, isFallback)
        {
            // This overload runs after the itemId one, so (action, 1, 2, "Home", null, true) gives
            // GroupId 1 and ItemId 2.
            GroupId = groupId;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu y ID de grupo definidos y con una <see cref="Action"/> definido.
        /// </summary>
        /// <param name="action">Acción a ejecutar.</param>
        /// <param name="groupId">El id de grupo de menu.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="order">El orden en la que este menú aparecerá en el panel de navegación.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        public NavMenuItem(Action action, int groupId, int itemId, int order, string title, int? icon, bool isVisible, bool isFallback = false)
            : this(action, groupId, itemId, title, icon, isVisible, isFallback)
        {
            // With eight arguments this overload beats the one below, since it needs no defaults.
            // The eighth bool then sets IsFallback, not IsExcludedFromHistory as in the
            // Destination overloads.
            Order = order;
        }

        /// <summary>
        /// Iniciazulaza nueva instancia de la clase <see cref="NavMenuItem"/> con ID de menu y ID de grupo definidos y con una <see cref="Action"/> definido.
        /// </summary>
        /// <param name="action">Acción a ejecutar.</param>
        /// <param name="groupId">El id de grupo de menu.</param>
        /// <param name="itemId">El ID del menu.</param>
        /// <param name="order">El orden en la que este menú aparecerá en el panel de navegación.</param>
        /// <param name="title">El título a presentar.</param>
        /// <param name="icon">El icono.</param>
        /// <param name="isVisible">Menú visible.</param>
        /// <param name="isExcludedFromHistory">Si se añade un historial de navegación.</param>
        /// <param name="isFallback">Destino por defecto al hacer 'back'.</param>
        public NavMenuItem(Action action, int groupId, int itemId, int order, string title, int? icon, bool isVisible = true, bool isExcludedFromHistory = false, bool isFallback = false)
            : this(action, groupId, itemId, order, title, icon, isVisible, isFallback)
        {
            // isFallback already flows through the chain, so only IsExcludedFromHistory is set
            // here.
            IsExcludedFromHistory = isExcludedFromHistory;
        }

        /// <summary>
        /// Obtiene el identificador de grupo común de todos los <see cref="IMenuItem"/>.
        /// </summary>
        /// <value>El valor por defecto es <see cref="IMenu.None"/>.</value>
        public int GroupId { get; }

        /// <summary>
        /// Obtiene el identificador de este <see cref="IMenuItem"/>.
        /// </summary>
        /// <value>El valor por defecto es <see cref="IMenu.None"/>.</value>
        public int ItemId { get; }

        /// <summary>
        /// Obtiene un valor que controla dónde aparece este elemento dentro del conjunto de elementos de menú de aparición estándar del sistema.
        /// </summary>
        /// <value>El valor por defecto es <see cref="IMenu.None"/>.</value>
        /// <remarks>
        /// <para>Los 16 bits superiores de este entero son el identificador de grupo único al que pertenece este elemento de menú; los 16 bits inferiores dictan el orden de ordenación predeterminado del conjunto al que pertenece.</para>
        /// <para>Los valores deben usar el formarto <see cref="IMenu.CategoryContainer"/>, <see cref="IMenu.CategorySystem"/> o <see cref="IMenu.CategorySecondary"/> proporcionado. <see cref="IMenu.MakeGroupId(int)"/>.</para>
        /// </remarks>
        public int Order { get; }

        /// <summary>
        /// Obtiene el icono.
        /// </summary>
        /// <value>El valor por defecto es <see langword="null" />.</value>
        public int? Icon { get; }

        /// <summary>
        /// Obtiene el título de la opción de menú actual.
        /// </summary>
        /// <value>El valor es <see langword="null" />, por defecto.</value>
        public string Title { get; }

        /// <summary>
        /// Obtiene el tipo de actividad o fragmento a presentar.
        /// </summary>
        public Type Destination { get; }

        /// <summary>
        /// Obtiene la acción a ejecutar.
        /// </summary>
        public Action Action { get; }

        /// <summary>
        /// Obtiene un valor que indica si el elemento de menú se muestra o no. Si el elemento no está visible, la siguiente <see cref="IMenuItem"/> de nivel inferior. será visible en su lugar.
        /// </summary>
        /// <value>El valor por defecto es <see langword="true" />, o visible.</value>
        /// <remarks>Esto es útil para los elementos que pueden o no aparecer en función de otras preferencias de visualización. (Por ejemplo, en la vista de mensajería, el elemento "marcar como leído" solo aparece cuando aún no se han leído los mensajes).</remarks>
        public bool IsVisible { get; }

        /// <summary>
        /// Obtiene si el elemento de menú no debe añadirse a la pila de navegación para generar un historial.
        /// </summary>
        /// <value>El valor por defecto es <see langword="false" />.</value>
        public bool IsExcludedFromHistory { get; }

        /// <summary>
        /// Obtiene si el elemento de menú es la opción por defecto si no se puede ir a ninguna parte más en la navegación.
        /// </summary>
        /// <value>El valor por defecto es <see langword="false" />.</value>
        public bool IsFallback { get; }
    }
}
