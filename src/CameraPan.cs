/*
 * Pans a singleton camera by mouse drag. EnablePan records the start position, raises the camera
 * 7.5 units over one second and then allows dragging. While dragging is allowed and AnimalMenu is
 * closed, the camera moves on x and z within a box around that start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class CameraPan : MonoBehaviour
{
	public static CameraPan instance;

	Vector3 startMousePos;
	Vector3 startCamPos;

	bool panEnabled = false;

	void Awake()
	{
		instance = this;
	}

	void Start () 
	{
	}

	public void EnablePan ()
	{
		if (panEnabled) return;

		startCamPos = transform.position;

		transform.DOMoveY (transform.position.y + 7.5f, 1).OnComplete(() => {
			panEnabled = true;

		});
	}

	public void DisablePan ()
	{
		panEnabled = false;
	}
		
	void Update () 
	{
		if (panEnabled && !AnimalMenu.menuOpen)
		{
			if (Input.GetMouseButtonDown (0))
			{
				startMousePos = Input.mousePosition;
			}
			else if (Input.GetMouseButton (0))
			{
				// Example: a 108-pixel horizontal drag on a 1080-pixel-wide screen gives diff.x of
				// 1, so the camera x moves by 1 against the drag.
				var diff = (Input.mousePosition - startMousePos)/Screen.width*10;
				// Horizontal drag moves x within start-6 to start+7, and vertical drag moves z
				// within start-3 to start+6.
				float xPos = Mathf.Clamp (transform.position.x - diff.x, startCamPos.x - 6, startCamPos.x + 7);
				float zPos = Mathf.Clamp (transform.position.z - diff.y, startCamPos.z - 3, startCamPos.z + 6);

				transform.position = new Vector3 (xPos, transform.position.y, zPos);

				// The start resets every frame, so each diff is only the movement since the
				// previous frame.
				startMousePos = Input.mousePosition;
			}
		}
	}
}
