// Stand-in for the game's service registry and battle state (Landfall.TABS, Landfall.TABS.GameState).
using System;
using System.Collections.Generic;

namespace Landfall.TABS
{
    // The host registers services; the plug-in asks for them.
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void Register<T>(T service)
        {
            services[typeof(T)] = service;
        }

        // Null when nothing is registered for T.
        public static T GetService<T>()
        {
            object service;
            return services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
        }
    }
}

namespace Landfall.TABS.GameState
{
    public enum GameState
    {
        PlacementState,
        BattleState
    }

    // The host switches the state.
    public class GameStateManager
    {
        public GameState GameState { get; set; }
    }
}
