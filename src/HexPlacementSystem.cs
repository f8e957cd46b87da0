/*
 * Shows a preview of the selected structure on the hovered hex tile and turns held build or remove
 * inputs into placements or removals. On each call, UpdateHover finds the hovered tile and
 * rebuilds the placement context when the tile or the rotation changes. It then sets a ghost copy
 * of the prefab to face the neighbour chosen by the rotation index and moves debug spheres onto
 * the context's input and output ports. OnActionStarted opens a hold bar, and OnActionPerformed
 * acts only when the hold ends on the tile where it began. Leaving that tile or canceling resets
 * the hold. SetSelectedPrefab swaps the ghost and forces a context rebuild.
 */
using System.Collections.Generic;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
	public class HexPlacementSystem
	{
		/// <summary>
		/// Set by UpdateHover, and null while no tile is under the pointer.
		/// </summary>
		public HexTile HoveredTile { get; private set; }

		private readonly BuildMode controller;
		private readonly Material ghostMaterial;
		private readonly Material ghostInvalidMaterial;

		private NetworkTileContentBase selectedStructurePrefab;
		private GameObject ghost;
		private PlacementContext hoveredContext;

		/// <summary>
		/// The tile where the current hold began; a hold that moves to another tile is canceled.
		/// </summary>
		private bool actionInProgress;
		private HexTile actionTile;

		/// <summary>
		/// The rotation index hoveredContext was built with; -1 marks it stale.
		/// </summary>
		private int lastRotationIndex;
		private int _currentRotationIndex;

		private int CurrentRotationIndex
		{
			get => _currentRotationIndex;
			set
			{
				// Wraps the index onto the hovered tile's neighbours, adding the count first so a
				// step of -1 wraps: with 6 neighbours, 0 - 1 gives (-1 + 6) % 6 = 5. With no
				// hovered tile, the raw value is kept.
				_currentRotationIndex = (HoveredTile != null && HoveredTile.Neighbors != null &&
				                         HoveredTile.Neighbors.Count > 0)
					? (value + HoveredTile.Neighbors.Count) % HoveredTile.Neighbors.Count
					: value;
			}
		}

		private readonly List<GameObject> outputDebugSpheres = new List<GameObject>();
		private readonly List<GameObject> inputDebugSpheres = new List<GameObject>();

		public HexPlacementSystem(BuildMode controller, Material ghostMat, Material ghostInvalidMat)
		{
			this.controller = controller;
			ghostMaterial = ghostMat;
			ghostInvalidMaterial = ghostInvalidMat;
			CurrentRotationIndex = 0;

			// Six pooled markers of each colour; ports past the sixth get no marker, because the
			// update loops run over the pool.
			for (int i = 0; i < 6; i++)
			{
				GameObject sphere = CreateDebugSphere(Color.red);
				sphere.name = $"OutputDebugSphere_{i}";
				sphere.SetActive(false);
				outputDebugSpheres.Add(sphere);
			}

			for (int i = 0; i < 6; i++)
			{
				GameObject sphere = CreateDebugSphere(Color.green);
				sphere.name = $"InputDebugSphere_{i}";
				sphere.SetActive(false);
				inputDebugSpheres.Add(sphere);
			}
		}

		public void Clear()
		{
			ClearGhost();
			foreach (var sphere in outputDebugSpheres)
			{
				if (sphere != null)
				{
					Object.Destroy(sphere);
				}
			}

			foreach (var sphere in inputDebugSpheres)
			{
				if (sphere != null)
				{
					Object.Destroy(sphere);
				}
			}
		}

		public void SetSelectedPrefab(NetworkTileContentBase prefab)
		{
			// Reselecting the same prefab keeps the existing ghost.
			if (selectedStructurePrefab == prefab)
			{
				return;
			}

			selectedStructurePrefab = prefab;
			lastRotationIndex = -1; // rebuilds the hovered context (ports) for the new prefab
			// MakeGhost destroys the previous ghost and also assigns the field.
			ghost = MakeGhost(selectedStructurePrefab);
		}

		private GameObject CreateDebugSphere(Color color, float diameter = 0.25f)
		{
			GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			Object.Destroy(marker.GetComponent<Collider>());

			Renderer r = marker.GetComponent<Renderer>();
			r.material = controller.DebugSphereMaterial;

			// A property block colours each marker while all of them share DebugSphereMaterial.
			MaterialPropertyBlock mpb = new MaterialPropertyBlock();
			r.GetPropertyBlock(mpb);
			mpb.SetColor("_BaseColor", color);
			r.SetPropertyBlock(mpb);

			marker.transform.localScale = Vector3.one * diameter;
			return marker;
		}

		public void UpdateHover(HexSphere.HexSphere activeSphere)
		{
			// Compares against the tile from the previous call, so a hold is dropped as soon as
			// the pointer leaves its tile.
			if (actionInProgress && actionTile != HoveredTile)
			{
				OnActionCanceled(default);
			}

			// With nothing hovered, the context is cleared and the ghost and all markers are
			// hidden.
			if (!InteractionManager.Instance.GetHoveredTile(activeSphere, out HexTile tile))
			{
				HoveredTile = null;
				hoveredContext = null;

				if (ghost != null)
				{
					ghost.SetActive(false);
				}

				foreach (GameObject marker in outputDebugSpheres)
				{
					marker.SetActive(false);
				}

				foreach (GameObject marker in inputDebugSpheres)
				{
					marker.SetActive(false);
				}

				return;
			}

			// HoveredTile still holds the previous tile here, so the context is rebuilt only on a
			// change of tile or rotation.
			if (tile != HoveredTile || CurrentRotationIndex != lastRotationIndex)
			{
				hoveredContext = (tile != null && selectedStructurePrefab != null)
					? selectedStructurePrefab.MakePlacementContext(tile, CurrentRotationIndex)
					: null;

				lastRotationIndex = CurrentRotationIndex;
			}

			HoveredTile = tile;
			// A rotation made while no tile was hovered is wrapped onto this tile's neighbours.
			CurrentRotationIndex = CurrentRotationIndex;

			// There is no ghost while no prefab is selected, since MakeGhost returns null for a
			// null prefab.
			if (ghost == null)
			{
				return;
			}

			ghost.SetActive(true);
			ghost.transform.position = HoveredTile.WorldPosition;
			ghost.transform.localScale = selectedStructurePrefab.GetScaleForTile(tile);

			Quaternion finalRotation = HoveredTile.WorldRotation;
			if (HoveredTile.Neighbors != null && HoveredTile.Neighbors.Count > 0)
			{
				// The ghost faces the chosen neighbour: the local direction to it goes to world
				// space and is flattened onto the tile's tangent plane, giving a forward along the
				// surface and an up along the normal. A zero projection keeps the tile's own
				// WorldRotation.
				int neighborIndex = CurrentRotationIndex % HoveredTile.Neighbors.Count;
				HexTile selectedNeighbor = HoveredTile.Neighbors[neighborIndex];

				Vector3 normal = HoveredTile.Normal;

				Vector3 toNeighborLocal = selectedNeighbor.LocalPosition - HoveredTile.LocalPosition;
				Vector3 toNeighborWorld = activeSphere.transform.TransformDirection(toNeighborLocal.normalized);
				Vector3 toNeighborTangent = Vector3.ProjectOnPlane(toNeighborWorld, normal).normalized;

				if (toNeighborTangent != Vector3.zero)
				{
					finalRotation = Quaternion.LookRotation(toNeighborTangent, normal);
				}
			}

			ghost.transform.rotation = finalRotation;

			ghost.transform.localScale = Vector3.one * HoveredTile.GetRadius();

			// Port markers appear only for IO contexts; any other context hides them all.
			if (hoveredContext is IOPlacementContext context)
			{
				for (int i = 0; i < outputDebugSpheres.Count; i++)
				{
					if (i < context.Outputs.Count)
					{
						outputDebugSpheres[i].SetActive(true);
						outputDebugSpheres[i].transform.position = context.Outputs[i].WorldPosition;
					}
					else
					{
						outputDebugSpheres[i].SetActive(false);
					}
				}

				for (int i = 0; i < inputDebugSpheres.Count; i++)
				{
					if (i < context.Inputs.Count)
					{
						inputDebugSpheres[i].SetActive(true);
						inputDebugSpheres[i].transform.position = context.Inputs[i].WorldPosition;
					}
					else
					{
						inputDebugSpheres[i].SetActive(false);
					}
				}
			}
			else
			{
				foreach (GameObject marker in outputDebugSpheres)
				{
					marker.SetActive(false);
				}

				foreach (GameObject marker in inputDebugSpheres)
				{
					marker.SetActive(false);
				}
			}
		}

		public void OnActionStarted(InputAction.CallbackContext context)
		{
			if (HoveredTile == null)
			{
				return;
			}

			// A second start during a hold cancels it instead of starting another.
			if (actionInProgress)
			{
				OnActionCanceled(context);
				return;
			}

			float holdTime = InputSystem.settings.defaultHoldTime;
			// An action whose name contains "secondary", in any case, removes; any other action
			// builds.
			bool isRemove = context.action.name.ToLower().Contains("secondary");

			// Building needs a valid placement, and removing needs content on the tile; otherwise
			// no hold begins.
			if (!isRemove && !controller.IsValidPlacement)
			{
				return;
			}

			if (isRemove && !HoveredTile.HasContent)
			{
				return;
			}

			actionInProgress = true;
			actionTile = HoveredTile;

			Sprite icon = isRemove ? controller.RemoveIcon : controller.BuildIcon;
			Color color = isRemove ? Color.red : Color.green;
			ActionBarEvents.RequestHold(holdTime, icon, color);
		}

		public void OnActionCanceled(InputAction.CallbackContext context)
		{
			ActionBarEvents.CancelHold();
			actionInProgress = false;
			actionTile = null;
		}

		public void OnActionPerformed(InputAction.CallbackContext context)
		{
			// if we arrived here, the user held the input for the configured hold time
			if (!actionInProgress)
			{
				return;
			}

			// A hold that finishes on a different tile is canceled instead of acting.
			if (actionTile != HoveredTile)
			{
				actionInProgress = false;
				actionTile = null;
				ActionBarEvents.CancelHold();
				return;
			}

			if (context.action.name.ToLower().Contains("secondary"))
			{
				// Conditions are checked again because they may have changed during the hold.
				if (HoveredTile != null && HoveredTile.HasContent)
				{
					controller.RemoveAt(HoveredTile);
				}
			}
			else
			{
				if (HoveredTile != null && controller.IsValidPlacement)
				{
					controller.PlaceCurrent(HoveredTile, CurrentRotationIndex);
				}
			}

			actionInProgress = false;
			actionTile = null;
			ActionBarEvents.CompleteHold();
		}

		public void OnRotate(InputAction.CallbackContext context)
		{
			// ReadValue returns -1 / +1
			int step = (int)context.ReadValue<float>();
			if (!InputManager.Instance.IsGamepad && Keyboard.current.shiftKey.isPressed)
			{
				step = -step;
			}

			CurrentRotationIndex += step;
		}

		public void ClearGhost()
		{
			if (ghost != null)
			{
				Object.Destroy(ghost);
				ghost = null;
			}
		}

		private GameObject MakeGhost(NetworkTileContentBase structurePrefab)
		{
			ClearGhost();
			if (structurePrefab == null)
			{
				return null;
			}

			GameObject ghostInstance = Object.Instantiate(structurePrefab.gameObject);
			List<Object> thingsToRemove = new List<Object>();
			// Scripts and colliders are stripped so the copy is only visual.
			thingsToRemove.AddRange(ghostInstance.GetComponentsInChildren<MonoBehaviour>());
			thingsToRemove.AddRange(ghostInstance.GetComponentsInChildren<Collider>());

			foreach (Object thing in thingsToRemove)
			{
				Object.Destroy(thing);
			}

			// The ghost starts with the valid material and stays inactive until UpdateHover shows
			// it.
			UpdateGhostMaterial(true, ghostInstance);

			ghost = ghostInstance;
			ghost.SetActive(false);

			return ghostInstance;
		}

		public void UpdateGhostMaterial(bool isValid)
		{
			UpdateGhostMaterial(isValid, ghost);
		}

		public void UpdateGhostMaterial(bool isValid, GameObject ghostInstance)
		{
			if (ghostInstance == null)
			{
				return;
			}

			Material materialToApply = isValid ? ghostMaterial : ghostInvalidMaterial;

			Renderer[] renderers = ghostInstance.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers)
			{
				r.material = materialToApply;
			}
		}
	}
}
