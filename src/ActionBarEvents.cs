/*
 * Relays hold-bar requests through static events: callers raise a request with a duration, an
 * optional icon and a color, then cancel or complete it. Each event is raised only when something
 * is subscribed.
 */
#nullable enable
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public static class ActionBarEvents
    {
        public record HoldRequest(float HoldTime, Sprite Icon, Color Color);

        public static event Action<HoldRequest> OnHoldRequested;
        public static event Action OnHoldCanceled;
        public static event Action OnHoldCompleted;

        public static void RequestHold(float holdTime, Sprite icon = null, Color? color = null)
        {
            // A null color falls back to white, and an omitted icon stays null.
            OnHoldRequested?.Invoke(new HoldRequest(holdTime, icon, color ?? Color.white));
        }

        public static void CancelHold()
        {
            OnHoldCanceled?.Invoke();
        }

        public static void CompleteHold()
        {
            OnHoldCompleted?.Invoke();
        }
    }
}
