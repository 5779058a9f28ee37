/*
 * Test helpers for promise tests. SceneLoader returns a promise that resolves to a fixed MockScene
 * after a delay, and ControllerLocator maps scene names to new controller instances.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace uPromise.Test
{
	public class SceneLoader {
		public SceneLoader () {
		}
	
		public Promise<MockScene> Load(string sceneName) {
			// The format puts sceneName at {0} and the 3-second delay at {1}, the same delay that
			// is passed to StartNewDeferred.
			Debug.Log (string.Format("SceneLoader.Load - init scene loading delay by {1}s. SceneName={0}", sceneName, 3f));
			MockScene scene = new MockScene () {
				SceneName = sceneName,
				GameObjects = new List<string>() {
					"_app",
					"floor",
					"main camera",
				}
			};
			// The scene is built before the promise starts and resolved unchanged once the 3f
			// delay has passed.
			return PromiseFactory.StartNewDeferred<MockScene>((Deferred<MockScene> deferred) => {
				deferred.Resolve(scene);
			}, 3f); 
		}
		
	}

	public class ControllerLocator {
		public ControllerLocator () {
		}

		public ISceneController Locate(string sceneName) {
			switch(sceneName) {
			case "SceneA":
				return new SceneAController();
				
			case "SceneB":
				return new SceneBController();
				
			default:
				// Any name other than SceneA or SceneB throws NotSupportedException.
				throw new System.NotSupportedException();
			}
		}
	}

	public class MockScene {

		public MockScene() {}

		public string SceneName {
			get;
			set;
		}

		public List<string> GameObjects {
			get;
			set;
		}
	}
}
