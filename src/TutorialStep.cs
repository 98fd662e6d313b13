/*
 * Base for a tutorial popup that sits on the window stack. Subclasses decide in CheckEvent whether
 * a trigger opens them through OpenTx, which sets the overlay and background, opens the window and
 * applies any controls mode. OnClickClose records the step as seen and asks the tutorial canvas to
 * close the current tutorial. CloseTx hides the window, unsets the controls mode and can fire the
 * close trigger. CreateAround finds a reference object by path and has the tutorial box replicate
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialStep : ImprovedMonoBehavior, IClosableWindow
{
	[SerializeField] internal bool addFakeButton = true;
	internal TutxTrigger closeTrigger;
	[SerializeField] internal string tutoCode;
	[SerializeField] internal GameVersion versionAdded;
	[SerializeField] public bool canTriggerInBattle;
	[SerializeField] public TutorialBox tBox;
	internal bool displayed;
	internal ControlsMode ctrlMode = ControlsMode.NONE;

	public void Awake()
	{
		if (addFakeButton)
		{
			// The fake button is made the last sibling so it draws on top, and a click on it
			// closes the step.
			var go = UIX.Add("Prefabs/UI/Tutorial/TutorialFakeButton", true, gameObject);
			go.transform.SetAsLastSibling(); //move to front
			go.transform.GetComponent<Button>().onClick.AddListener(() =>
			{
				OnClickClose(true);
			});
		}
	}

	private void OnDestroy()
	{
	}

	public void OpenWindow()
	{
		UIX.AddWindowStack(this);
		gameObject.transform.MoveToFront();
		gameObject.FadeTo(1, -1);
		RequestTranslate();
	}

	public bool CloseWindow()
	{
		Debug.Log(gameObject.name + ".CloseWindow()");
		return OnClickClose();
	}

	public bool CloseTutorialWindow()
	{
		gameObject.TryHide();
		return UIX.RemoveWindowStack(this);
	}

	internal bool CreateAround(string pathReference, bool pathIsAbsolute = false)
	{
		// Returns true when there is nothing to build (no box or no path), so retry loops stop at
		// once. It returns false only when the reference cannot be found.
		if (tBox == null || string.IsNullOrEmpty(pathReference))
		{
			return true;
		}

		if (TryFindReferenceObject(pathReference, pathIsAbsolute, out GameObject goRef))
		{
			Debug.Log("tRef found. Create around it!");
			CreateAround(goRef);
			return true;
		}

		var canvasCon = CanvasController.Get();
		var myParentName = Application.isPlaying ? canvasCon?.name : transform.parent?.name;
		Debug.Log("[" + gameObject.name + "] parent: " + myParentName, gameObject);
		Debug.Log("[" + gameObject.name + "] tRef NOT FOUND: " + pathReference, gameObject);
		return false;
	}

	internal bool TryFindReferenceObject(string pathReference, bool pathIsAbsolute, out GameObject goRef)
	{
		goRef = null;
		if (string.IsNullOrEmpty(pathReference))
		{
			return false;
		}

		Transform refTransform = null;
		if (pathIsAbsolute)
		{
			// Each growing prefix is looked up, so "A//B/C" tries "A", "A/B" and "A/B/C", skipping
			// empty segments. The deepest prefix found wins, so a partly missing path yields its
			// deepest existing ancestor.
			var splitList = pathReference.Split('/');
			var accumulatedPath = "";
			foreach (var path in splitList)
			{
				if (path != "")
				{
					accumulatedPath += path;
					var go = GameObject.Find(accumulatedPath);
					if (go != null)
					{
						refTransform = go.transform;
					}
					accumulatedPath += "/";
				}
			}
		}
		else
		{
			// Relative paths are searched under the canvas while playing, or under this object's
			// parent otherwise.
			var searchRoot = Application.isPlaying ? CanvasController.Get()?.transform : transform.parent;
			if (searchRoot == null)
			{
				return false;
			}

			refTransform = searchRoot.transform.Find(pathReference);
		}
		if (refTransform == null)
		{
			return false;
		}

		goRef = refTransform.gameObject;
		return true;
	}

	internal void CreateAround(GameObject go)
	{
		if (tBox == null || go == null)
		{
			return;
		}

		tBox.Replicate(go);
	}

	public bool OnClickClose(bool triggerClose = true)
	{
		Debug.Log("OnClickClose()");
		// Stores the step's added version as the seen marker, which TutxGeneric.AlreadyDone
		// compares against.
		GameData.SetString(DataPrefix.TUTORIAL, tutoCode, (Client.GetVersionFrom(versionAdded) + "") ?? Application.version);
		return CanvasController.Tutorial().CloseCurrentTutorial(triggerClose);
	}

	internal void CloseTx(bool triggerClose = true)
	{
		CloseTutorialWindow();
		if (ctrlMode != ControlsMode.NONE)
		{
			Controls.Get().UnsetMode(ctrlMode);
		}

		if (triggerClose)
		{
			CanvasController.Tutorial().TriggerClose(closeTrigger);
		}
	}

	internal void OpenTx(bool background = false, bool overlay = true)
	{
		try
		{
			Debug.Log("OPEN TX " + gameObject.name);
		}
		catch (System.Exception e)
		{
			Debug.Log("failed to access gameobject.name?");
			Debug.Log(e.Message);
			return;
		}
		displayed = true;
		CanvasController.Tutorial().ShowOverlay(overlay);
		CanvasController.Tutorial().ShowBackground(background);
		OpenWindow();
		if (ctrlMode != ControlsMode.NONE)
		{
			Controls.Get().SetMode(ctrlMode);
		}
	}

	/// <summary>
	/// Base steps are never done and never open on events unless a subclass overrides these.
	/// </summary>
	internal virtual bool AlreadyDone(out TutxDoneFor reason)
	{
		reason = TutxDoneFor.NONE;
		return false;
	}

	internal virtual bool CheckEvent(TutxTrigger ev)
	{
		return false;
	}
}
