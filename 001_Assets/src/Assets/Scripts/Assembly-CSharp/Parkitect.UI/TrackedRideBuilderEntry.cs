/*
 * List entry for a tracked ride in the builder. It shows the ride's blueprint count, its base
 * price with a trailing plus, and a preview image. The preview is built by hand: a clone of the
 * ride gets its own track with one straight segment, a short train is spread evenly along that
 * segment, and the wrapper object is queued on the preview renderer, which reports back through
 * onItemRendered. buildBlueprint hides this window while a blueprint loader filtered to this ride
 * is open, and starts a blueprint builder for the file the player picks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class TrackedRideBuilderEntry : UIItemEntry {
		[SerializeField] private Text blueprintCountText;

		public override void setObject(SerializedMonoBehaviour item) {
			// A failing base setup is logged and not rethrown, so the blueprint count below is
			// still filled in.
			try {
				base.setObject(item);
			} catch (System.Exception exception) {
				Debug.Log(string.Format("Could not set {0} as item in TrackedRideBuilderEntry", item.name));
				Debug.LogError(exception);
			}
			
			blueprintCountText.text =
				TextUtility.formatNumber(BlueprintManager.Instance.getBlueprintsFor(item.getReferenceName()).Count);
		}

		/// <summary>
		/// Replaces the base price format with formatMoney and a trailing plus sign.
		/// </summary>
		protected override void updatePrice() {
			BuildableObject buildableObject = item.GetComponent<BuildableObject>();
			if (buildableObject != null && priceText != null) {
				priceText.text = TextUtility.formatMoney(buildableObject.getBasePrice()) + "+";
			}
		}

		protected override void renderItemEntry(bool cache) {
			if (rawImage == null)
				return;

			rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;

			TrackedRide trackedRide = (TrackedRide) item;

			// A cached texture is delivered at once, and none of the preview objects below are
			// created.
			if (cache) {
				Texture cachedTextrue = PreviewRenderer.Instance.fetchFromCache(item.gameObject);
				if (cachedTextrue != null) {
					onItemRendered(item.gameObject, cachedTextrue);
					return;
				}
			}

			GameObject previewWrapperGO = new GameObject("TrackedRidePreview");

			TrackedRide trackedRideClone = Instantiate(trackedRide);
			trackedRideClone.dontSerialize = true;
			trackedRideClone.isPreview = true;
			trackedRideClone.Initialize();

			GameObject trackedRideGameObject = trackedRideClone.gameObject;
			trackedRideGameObject.layer = 0;

			Track4 trackClone = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
			trackedRideClone.Track = trackClone;
			trackClone.dontSerialize = true;
			trackClone.isPreview = true;
			trackClone.Initialize();

			float totalCarLength = 0;
			List<Car> cars = new List<Car>();
			// The train has minTrainLength + 2 cars, capped first by defaultTrainLength and then
			// by maxTrainLength. For example, min 1, default 5 and max 4 gives min(min(3, 5), 4) =
			// 3 cars.
			int trainLength = Mathf.Min(Mathf.Min(trackedRide.getCarInstantiator().minTrainLength + 2,
				trackedRide.getCarInstantiator().defaultTrainLength), trackedRide.getCarInstantiator().maxTrainLength);
			for (int i = 0; i < trainLength; i++) {
				Car car = trackedRideClone.getCarInstantiator().instantiateCar(i, trainLength);
				car.setRestraintsClosed();
				totalCarLength += car.lengthAxis + car.offsetFront + car.offsetBack;
				cars.Add(car);
			}

			// The straight is one unit longer than the whole train, which leaves half a unit free
			// at each end.
			float extraSpace = 1;

			float totalWidth = totalCarLength + extraSpace;
			// The curve is laid out around this point, and the ride object is then placed at the
			// negated offset inside the wrapper.
			Vector3 trackCenter = new Vector3(-100, 0, 0);

			Straight4 straight = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Straight4>(Prefabs.Straight);
			CubicBezier curve = new CubicBezier();
			// The four control points split the span from -totalWidth/2 to +totalWidth/2 evenly
			// along x, which gives a straight line.
			curve.p0 = trackCenter + new Vector3(-totalWidth / 2, 0, 0);
			curve.p1 = trackCenter + new Vector3(-totalWidth / 4, 0, 0);
			curve.p2 = trackCenter + new Vector3(totalWidth / 4, 0, 0);
			curve.p3 = trackCenter + new Vector3(totalWidth / 2, 0, 0);
			straight.addCurve(curve);

			trackClone.addSegment(straight, 0);
			straight.dontSerialize = true;
			straight.isPreview = true;
			straight.Initialize();

			float distanceToCarPositionFromBackEdge = 0;
			for (int i = 0; i < cars.Count; i++) {
				Car car = cars[i];
				car.transform.parent = straight.transform;
				car.track = trackClone;
				car.dontSerialize = true;
				car.isPreview = true;

				// The distance passed is negative and grows with each car. It adds the half-unit
				// margin, the full lengths of the cars already placed, and this car's front
				// offset. For example, a first car with offsetFront 0.2 gets -(0.5 + 0 + 0.2) =
				// -0.7.
				car.reposition(trackClone.getTForDistance(1,
					-((totalWidth - totalCarLength) / 2) - distanceToCarPositionFromBackEdge - car.offsetFront), 0, null);

				distanceToCarPositionFromBackEdge += car.lengthAxis + car.offsetBack + car.offsetFront;
			}

			trackedRideGameObject.transform.parent = previewWrapperGO.transform;
			trackedRideGameObject.transform.localPosition = -trackCenter;

			// The wrapper is kept inactive and handed to the renderer as a manually prepared
			// instance rather than a prefab.
			previewWrapperGO.SetActive(false);
			
			RenderQueueEntry renderQueueEntry = new RenderQueueEntry();
			renderQueueEntry.itemPrefab = previewWrapperGO;
			renderQueueEntry.isManuallyPreparedInstance = true;
			renderQueueEntry.onRenderedHandler = onItemRendered;
			renderQueueEntry.cache = cache;
			
			PreviewRenderer.Instance.render(renderQueueEntry);
		}

		public void buildBlueprint() {
			GetComponentInParent<UIWindowFrame>().hide();
			
			LoadBlueprintWindow window =
				UIWindowsController.Instance.spawnWindowFromPrefab<LoadBlueprintWindow>(
					ScriptableSingleton<UIAssetManager>.Instance.loadBlueprintWindowGO);
			window.loadFilteredBy(item.getReferenceName());
			// Picking a blueprint closes the parent window and starts a blueprint builder on that
			// file. Closing the loader window shows the parent window again.
			window.OnLoad += delegate(BlueprintEntry entry) {
				GetComponentInParent<UIWindowFrame>().close();

				BlueprintBuilder builder =
					Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintBuilderGO);
				builder.filePath = entry.filePath;
			};
			window.windowFrame.onClose += delegate(UIWindowFrame frame) {
				GetComponentInParent<UIWindowFrame>().show();
			};
		}
	}
}
