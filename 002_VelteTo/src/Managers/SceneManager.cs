/*
 * Moves between the menu, character-creation and game scenes behind a full-screen fader. LoadScene
 * fades the canvas group to opaque and then asks Unity to load the target scene. The sceneLoaded
 * handler fades the group back out and initializes the managers that scene needs. A flag is set
 * when a load starts and cleared when any scene finishes loading, so load requests made in between
 * are dropped.
 */
using DG.Tweening;
using VelteTo.Attributes;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace VelteTo.Managers
{
	[UnitySingleton(UnitySingletonAttribute.Type.ExistsInScene, dontDestroyOnLoad: true)]
	public class SceneManager : UnitySingleton<SceneManager>
	{
		#region instance vars
		public string CurrentSceneName { get; private set; }

		[SerializeField] private CanvasGroup _sceneLoadFader = null;

		private bool _isChangingScene;
		#endregion

		#region class constants
		private const string MenuSceneName				= "MainMenu";
		private const string CharacterCreationSceneName	= "CharacterCreator";
		private const string GameSceneName				= "Game";
		#endregion


		#region public methods
		public override void Initialize()
		{
		}

		public void LoadGameScene() => LoadScene(GameSceneName);

		public void LoadCharacterCreationScene() => LoadScene(CharacterCreationSceneName);

		public void LoadMenuScene() => LoadScene(MenuSceneName);

		public bool IsInMenuScene() => CurrentSceneName == MenuSceneName;

		public bool IsInGameScene() => CurrentSceneName == GameSceneName;
		#endregion

		#region private methods
		private void LoadScene(string sceneName)
		{
			// Requests made while a fade-out or load is pending are ignored, not queued.
			if (_isChangingScene) { return; }

			if (CurrentSceneName == GameSceneName)
			{
				// Windows are closed before the fade starts, so the game UI does not stay open
				// underneath the fader.
				UIManager.Instance.CloseAllOpenWindows();
			}

			_isChangingScene = true;

			// fade out
			Sequence fadeOut = DOTween.Sequence();
			// The scene load starts after 0.1 + 0.75 + 0.1 = 0.95 seconds, once the fader is fully
			// opaque.
			fadeOut.AppendInterval(0.1f).Append(_sceneLoadFader.DOFade(1.0f, 0.75f)).AppendInterval(0.1f).OnComplete(() => { UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName); });
			fadeOut.Play();
		}
		#endregion

		#region MonoBehaviour methods
		private void OnEnable()
		{
			// Starting opaque means the first scene fades in from the covered state, as later
			// scenes do.
			_sceneLoadFader.alpha = 1.0f;

			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneFinishedLoading;
		}

		private void OnDisable()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneFinishedLoading;
		}
		#endregion

		#region event handlers
		private void OnSceneFinishedLoading(Scene scene, LoadSceneMode mode)
		{
			CurrentSceneName = scene.name;
			// This is cleared on every sceneLoaded event, including loads not started through
			// LoadScene, and before the checks below, so LoadMenuScene can run from this handler.
			_isChangingScene = false;

			// fade in
			Sequence fadeIn = DOTween.Sequence();
			fadeIn.AppendInterval(0.75f).Append(_sceneLoadFader.DOFade(0.0f, 1.5f));
			fadeIn.Play();

			if (!PreferencesManager.InstanceExists)
			{
				PreferencesManager.Instance.Initialize();
			}

			if (scene.name == MenuSceneName)
			{
				// main menu
				ResourceManager.Instance.Initialize();
				NetworkManager.Instance.Initialize();
				AudioManager.Instance.Initialize();
				Debug.Log("Loaded Menu Scene");
			}
			else if (scene.name == CharacterCreationSceneName)
			{
				// character creation
				AudioManager.Instance.Initialize();
				Debug.Log("Loaded Character Creation Scene");
			}
			else if (scene.name == GameSceneName)
			{
				// game scene
				if (!NetworkManager.Instance.IsConnected)
				{
					// the game scene loaded without a connection -> return to the menu
					LoadMenuScene();
					// Returning here skips all game-scene initialization and LoadComplete while
					// the menu load is under way.
					return;
				}

				GameManager.Instance.Initialize();

				WorldManager.Instance.Initialize();
				UIManager.Instance.Initialize();

				// additive scene components
				CookingManager.Instance.Initialize();
				BarterManager.Instance.Initialize();
				DialogManager.Instance.Initialize();
				AudioManager.Instance.Initialize();
				BankManager.Instance.Initialize();

				// Called only after every game-scene manager above has been initialized.
				NetworkManager.Instance.LoadComplete();

				Debug.Log("Loaded Game Scene");
			}
		}
		#endregion
	}
}
