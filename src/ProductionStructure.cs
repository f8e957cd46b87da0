/*
 * Runs the server-side production loop for IO structures. Each frame the server re-picks a recipe
 * when the inventory has changed and checks tile, recipe and output space. It then advances a
 * timer scaled by the planet's energy satisfaction and produces once the recipe interval elapses.
 * Producing consumes recipe inputs, adds the output stack and marks the inventory dirty, so the
 * recipe is chosen again next frame. Working state and produced item are network variables, and
 * the status label is redrawn only when marked dirty. OnPlaced must run before recipe lookup,
 * since it sizes the cached input array.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	public abstract class ProductionStructure : IOStructure, IEnergyConsumer
	{
		[Header("Production Settings")]
		[SerializeField]
		private float baseProductionInterval = 1.0f;

		public bool IsWorking
		{
			get => isWorking.Value;
			protected set => isWorking.Value = value;
		}
		public bool ValidTile { get; private set; }

		protected float productionTimer;

		protected Recipe? currentRecipe;

		private ItemID[] cachedInputIds;

		protected virtual bool CustomProductionTimerHandling => false;
		[SerializeField]
		protected float productionTimeMultiplier = 1.0f;
		protected float ProductionInterval
		{
			get
			{
				// Recipe time overrides the base interval, then the multiplier scales it; for
				// example, a 2 s recipe with multiplier 1.5 gives 3 s.
				return (currentRecipe?.baseProductionTime ?? baseProductionInterval) * productionTimeMultiplier;
			}
		}

		public ItemID ProducedItemID => producedItemID.Value;
		protected virtual ItemData ProducedItemData => ItemDatabase.Instance.GetData(ProducedItemID);

		[Header("Energy Settings")]
		[SerializeField, InfoBox("Energy demand per second")]
		protected float energyConsumption = 0.5f;
		public float EnergyDemandPerSecond => energyConsumption;

		public float EnergySatisfactionRatio { get; set; }

		#region Netcode Variables

		private readonly NetworkVariable<bool> isWorking = new();

		private readonly NetworkVariable<ItemID> producedItemID = new();

		#endregion

		protected override void OnPlaced(IOPlacementContext ctx)
		{
			base.OnPlaced(ctx);

			cachedInputIds = new ItemID[inputTiles.Count];

			ValidTile = IsOnValidTile();

			Planet.EnergyManager.RegisterConsumer(this);
		}

		public override void OnRemove()
		{
			base.OnRemove();

			Planet.EnergyManager.UnregisterConsumer(this);
		}

		protected override void Update()
		{
			base.Update();

			if (!IsServer)
				return;

			//  If Inventory is dirty, we need to find a new recipe

			if (inventoryDirty)
			{
				currentRecipe = DetermineNextRecipe();
				inventoryDirty = false;

				// Zero is written when no recipe matches.
				producedItemID.Value = currentRecipe?.outputItem.itemID ?? 0;
			}

			bool canProduce = ValidTile && HasValidRecipe() && HasOutputSpace() && CanProduce();

			if (!canProduce)
			{
				if (IsWorking)
				{
					IsWorking = false;
					OnStopWorking();
					uiDirty = true;
				}

				UpdateStatusUI();
				return;
			}

			// Structures with no energy demand run at full speed.
			float ratio = energyConsumption > 0 ? Planet.EnergyManager.SatisfactionRatio : 1.0f;
			bool canWork = ratio > 0f;

			if (canWork != IsWorking)
			{
				IsWorking = canWork;
				uiDirty = true;
				if (IsWorking) OnStartWorking();
				else OnStopWorking();
			}

			if (IsWorking)
			{
				if (CustomProductionTimerHandling)
				{
					// Subclasses that time themselves get Produce on every working frame.
					Produce();
				}
				else
				{
					// Scaling by the ratio slows production under low power; at 0.5, a 2 s
					// interval takes 4 s.
					productionTimer += Time.deltaTime * ratio;

					if (productionTimer >= ProductionInterval)
					{
						Produce();
						// The reset drops any leftover time past the interval.
						productionTimer = 0f;
					}
				}
			}

			UpdateStatusUI();
		}

		protected virtual bool CanProduce() => true;
		protected virtual bool HasValidRecipe() => currentRecipe != null;

		protected virtual bool HasOutputSpace()
		{
			if (!netOutputBuffer.Value.IsValid())
				return true;

			// An invalid buffer counts as empty. Otherwise space remains below the item's stack
			// size, or below 999 when its data is missing.
			return netOutputBuffer.Value.quantity < (ProducedItemData?.MaxStackSize ?? 999);
		}

		protected virtual void OnStartWorking() { }

		protected virtual void OnStopWorking()
		{
			// Partial progress is lost whenever work stops.
			productionTimer = 0f;
		}

		protected virtual void Produce()
		{
			if (currentRecipe == null)
				return;

			Recipe recipe = currentRecipe.Value;

			if (recipe.inputItems != null && recipe.inputItems.Length > 0)
			{
				// All inputs are checked before any is consumed, so a short input never leaves the
				// others partly taken.
				foreach (var input in recipe.inputItems)
				{
					if (!HasInputQuantity(input.itemID, input.quantity))
						return;
				}

				foreach (var input in recipe.inputItems)
					ConsumeFromInput(input.itemID, input.quantity);
			}

			AddToOutput(recipe.outputItem);

			// Forces a new recipe check next frame, since inputs may have run out.
			inventoryDirty = true;
			uiDirty = true;
		}

		protected virtual Recipe? DetermineNextRecipe()
		{
			if (netInputBuffers == null || netInputBuffers.Count == 0)
				return null;

			for (int i = 0; i < netInputBuffers.Count; i++)
				cachedInputIds[i] = netInputBuffers[i].itemID;

			// Zero IDs are empty buffers; fewer filled buffers than InputTileCount means no
			// recipe.
			ItemID[] inputIds = Array.FindAll(cachedInputIds, id => id != 0);

			if (inputIds.Length < InputTileCount)
				return null;

			if (RecipeDatabase.Instance.TryGetRecipe(inputIds, out var recipe))
				return recipe;

			return null;
		}

		protected virtual bool IsOnValidTile() => true;

		protected virtual void UpdateStatusUI()
		{
			if (!statusDisplay || !uiDirty)
				return;

			string statusText;
			Color col;

			// Checks run in priority order, so only the first problem is shown; for example, a
			// ratio of 0.25 reads "Low Power: 25% Speed".
			if (!ValidTile)
			{
				statusText = "Cannot produce here";
				col = Color.red;
			}
			else if (!HasValidRecipe())
			{
				statusText = "No valid recipe";
				col = Color.red;
			}
			else if (!HasOutputSpace())
			{
				statusText = "Output full";
				col = Color.yellow;
			}
			else if (energyConsumption > 0 && EnergySatisfactionRatio < 1.0f)
			{
				// Energy Starvation Logic
				if (EnergySatisfactionRatio <= 0f)
				{
					statusText = "No Power";
					col = Color.red;
				}
				else
				{
					statusText = $"Low Power: {EnergySatisfactionRatio * 100:0}% Speed";
					col = new Color(1f, 0.5f, 0f); // Orange
				}
			}
			else
			{
				statusText = $"Status: Working\nStored: {netOutputBuffer.Value.quantity}";
				col = Color.green;
			}

			statusDisplay.text = statusText;
			statusDisplay.color = col;

			uiDirty = false;
			TextMeshUtils.LookAtCamera(statusDisplay, null);
		}
	}
}
