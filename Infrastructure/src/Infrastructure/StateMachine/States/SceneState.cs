using Infrastructure.Services.SceneLoading;

namespace Infrastructure.StateMachine.States
{
    /// <summary>
    /// Общая основа для состояний, где всё начинается с загрузки своей сцены.
    /// </summary>
    public abstract class SceneState : IState
    {
        private readonly ISceneLoader _sceneLoader;

        protected SceneState(ISceneLoader sceneLoader)
        {
            _sceneLoader = sceneLoader;
        }

        protected abstract string SceneName { get; }

        /// <summary>
        /// Loading the already active scene skips the fade and calls OnSceneLoaded at once.
        /// </summary>
        public virtual void Enter() => _sceneLoader.Load(SceneName, OnSceneLoaded);
        public virtual void Exit() { }

        /// <summary>
        /// Runs after the new scene has loaded and before the fade-in.
        /// </summary>
        protected virtual void OnSceneLoaded() { }
    }
}
