/*
 * Keeps a Mogre 3D scene in step with one project and the current selection. SetProject tears down
 * every render object of the previous project, then builds cubes for Bauteile and their
 * Unterbauteile, spheres for Aufpunkt and Quelle positions, textured quads for Verteilungen, and a
 * line box for the current Sichtbereich. Later project edits arrive through ModificationFinished,
 * and HandleProjectModified applies them piece by piece. Four dictionaries map model objects to
 * their render objects and are the shared state every method reads, with mCurrentSelection driving
 * colours and highlighting. A left double-click picks a cube and selects its Bauteil; most update
 * methods return early before a project is set or after the renderer is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Aufpunkte;
using RALRAREX.Application.Utils;
using Mogre;
using RALRAREX.Application.Model.Project;

namespace RALRAREX.Application.UI.Window3D
{
	internal class Window3DController
	{
		/// <summary>
		/// Pairs a Bauteil's cube with its optional line box, which exists only while the Bauteil
		/// is selected and line highlighting is on.
		/// </summary>
		private class RenderedBauteilBase
		{
			public IRenderObject RenderObject;
			public IRenderObject Wireframe;
		}

		private class RenderedLink
		{
			public IRenderObject LinkLine;
		}

		/// <summary>
		/// A struct, so TryGetValue hands back a copy; only the RenderObject reference is used from
		/// such copies.
		/// </summary>
		private struct RenderedVerteilung
		{
			public IRenderObject RenderObject;
			public Image Image;
			public TexturePtr Texture;
		}

		/// <summary>
		/// Cubes are created with this mask, and the double-click pick filters by the same mask.
		/// </summary>
		private const uint BAUTEIL_QUERY_MASK_BIT = 1;
		private readonly Renderer mRenderer;
		private bool mRendererDisposed;
		private Project mCurrentProject;
		private IRenderObject mCurrentSichtbereichBox;
		private bool mNachweisWindowHooked;

		private readonly Dictionary<IBauteilBase, RenderedBauteilBase> mRenderedBauteile = new Dictionary<IBauteilBase, RenderedBauteilBase>();
		private readonly Dictionary<IAufpunktPosition, IRenderObject> mRenderedAufpunktPositionen = new Dictionary<IAufpunktPosition, IRenderObject>();
		private readonly Dictionary<IQuellePosition, IRenderObject> mRenderedQuellePositionen = new Dictionary<IQuellePosition, IRenderObject>();
		private readonly Dictionary<IVerteilung, RenderedVerteilung> mRenderedVerteilungen = new Dictionary<IVerteilung, RenderedVerteilung>();

		/// <summary>
		/// Replaced as a whole by UpdateSelection rather than edited in place.
		/// </summary>
		private HashSet<Object> mCurrentSelection = new HashSet<Object>();
		private readonly List<RenderedLink> mRenderedLinks = new List<RenderedLink>();

		/// <summary>
		/// Passed on as 1.0 - BauteilOpacity; with the default of 0.1 the Bauteil colour setter
		/// receives 0.9.
		/// </summary>
		public double BauteilOpacity { get; set; } = 0.1;
		public double VerteilungOpacity { get; set; } = 0.5;

		public Window3DController(Renderer renderer)
		{
			mRenderer = renderer;
			renderer.WindowsFormsPanel.MouseDoubleClick += WindowsFormsPanel_MouseDoubleClick;
		}

		/// <summary>
		/// Only the left button acts. The first picked object that is a rendered, visible Bauteil
		/// wins, and the loop stops there, so a cube hidden outside the Sichtbereich can't be
		/// selected.
		/// </summary>
		private void WindowsFormsPanel_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left) {
				foreach (var movableObj in mRenderer.ScreenPick(e.X, e.Y, BAUTEIL_QUERY_MASK_BIT)) {
					var bauteil = movableObj as IBauteilBase;
					if (bauteil != null && mRenderedBauteile.TryGetValue(bauteil, out var renderedBauteil) && renderedBauteil.RenderObject.Visible) {
						if (bauteil is IUnterbauteil) {
							// An Unterbauteil sets both levels: its parent as the IBauteil
							// selection, then itself as the IUnterbauteil selection.
							App.CURRENT_PROJECT.SelectionManager.SetSingleSelection(this, typeof(IBauteil), ((IUnterbauteil)bauteil).Parent);
							App.CURRENT_PROJECT.SelectionManager.SetSingleSelection(this, typeof(IUnterbauteil), bauteil);
						}
						else if (bauteil is IBauteil) {
							App.CURRENT_PROJECT.SelectionManager.SetSingleSelection(this, typeof(IBauteil), bauteil);
						}
						break;
					}
				}
				return;
			}
		}


		public void DisposeRenderer()
		{
			// The flag makes repeated calls harmless and also stops the colour and link-line
			// updates from touching the disposed renderer.
			if (!mRendererDisposed) {
				mRenderer.Dispose();
				mRendererDisposed = true;
			}
		}

		/// <summary>
		/// Modulate blending, or plain alpha blending when modulate is false. Depth writes are off
		/// so see-through objects don't hide what lies behind them. Example with defaults: colour
		/// (1, 0.5, 0) gives ambient (0.3, 0.15, 0) and diffuse (0.7, 0.35, 0), with diffuse alpha
		/// taken from the colour's A.
		/// </summary>
		private Material CreateMaterial(Color color, float ambientFactor = 0.3f, float diffuseFactor = 0.7f, bool modulate = true)
		{
			var material = mRenderer.CreateMaterial();
			if (modulate) {
				material.SetSceneBlending(SceneBlendType.SBT_MODULATE);
			}
			else {
				material.SetSceneBlending(SceneBlendFactor.SBF_SOURCE_ALPHA, SceneBlendFactor.SBF_ONE_MINUS_SOURCE_ALPHA);
			}
			var ambient = color * ambientFactor;
			material.SetAmbient(ambient.R, ambient.G, ambient.B);
			material.SetDepthWriteEnabled(false);
			var diffuse = color * diffuseFactor;
			material.SetDiffuse(diffuse.R, diffuse.G, diffuse.B, color.A);
			return material;
		}

		/// <summary>
		/// The cube is sized by dX, dY, dZ on a child node, and the root node carries X, Y, Z.
		/// Initial colouring is applied before the entry is registered; children are added by
		/// AddBauteilBase, not here.
		/// </summary>
		private RenderedBauteilBase AddBauteilRenderObject(IBauteilBase bauteil)
		{
			var material = CreateMaterial(App.SETTINGS.ColorBauteil, ambientFactor : 0.9f, diffuseFactor : 0.1f);

			var objectRootNode = mRenderer.CreateSceneNode();
			var bauteilNode = mRenderer.CreateCube((float)bauteil.dX, (float)bauteil.dY, (float)bauteil.dZ, material, bauteil, BAUTEIL_QUERY_MASK_BIT);
			// Uses the same render queue group as the Aufpunkt and Quelle spheres.
			bauteilNode.GetAttachedObject(0).RenderQueueGroup = 55;
			objectRootNode.AddChild(bauteilNode);

			objectRootNode.Position = new Vector3((float)bauteil.X, (float)bauteil.Y, (float)bauteil.Z);

			var renderObject = mRenderer.Add(objectRootNode, GetColorSetter(material, 0.9f, 0.1f));

			var renderedBauteil = new RenderedBauteilBase {
				RenderObject = renderObject
			};
			UpdateBauteilRendering(bauteil, renderedBauteil);
			mRenderedBauteile.Add(bauteil, renderedBauteil);
			return renderedBauteil;
		}

		/// <summary>
		/// Recolours every Bauteil and position, because a null modified set counts as everything.
		/// </summary>
		internal void UpdateSelection(object[] newSelection)
		{
			mCurrentSelection = new HashSet<Object>(newSelection);
			UpdateColorsAndHighlighting(modified : null, updateBauteile : true);
		}

		/// <summary>
		/// The returned setter sets ambient to colour × opacity and diffuse to colour ×
		/// diffuseFactor. Example: white at opacity 0.9 with factor 0.1 gives ambient 0.9 and
		/// diffuse RGB 0.1.
		/// </summary>
		private static Action<Color, double> GetColorSetter(Material material, float ambientFactor = 0.3f, float diffuseFactor = 0.7f)
		{
			return (c, o) => {
				var mod = c * o;
				var diff = c * diffuseFactor;
				material.SetAmbient(mod.R, mod.G, mod.B);
				material.SetDiffuse(diff.R, diff.G, diff.B, diff.A);
			};
		}

		/// <summary>
		/// Recolours Bauteile and positions from the new settings; Verteilungen keep their white
		/// tint.
		/// </summary>
		internal void ProgramSettingsChanged()
		{
			UpdateColorsAndHighlighting(modified : null, updateVerteilungen: false, updateBauteile : true);
		}

		/// <summary>
		/// IUnterbauteil is tested first, so an object implementing both interfaces gets
		/// Unterbauteil colours. Any other IBauteilBase throws.
		/// </summary>
		private void GetColorSettings(IBauteilBase bauteilBase, out Color color, out Color highlightColor, out bool wireframeHighlighting)
		{
			if (bauteilBase is IUnterbauteil) {
				color = App.SETTINGS.ColorUnterBauteil;
				highlightColor = App.SETTINGS.ColorUnterBauteilHighlight;
				wireframeHighlighting = App.SETTINGS.UnterBauteilLineHighlighting;
			}
			else if (bauteilBase is IBauteil) {
				color = App.SETTINGS.ColorBauteil;
				highlightColor = App.SETTINGS.ColorBauteilHighlight;
				wireframeHighlighting = App.SETTINGS.BauteilLineHighlighting;
			}
			else {
				throw new System.InvalidOperationException();
			}
		}

		/// <summary>
		/// There are three outcomes. Unselected: no line box, base colour. Selected with line
		/// highlighting: a line box in the highlight colour while the cube keeps its base colour.
		/// Selected without it: the cube itself takes the highlight colour. Any old line box is
		/// removed first, so repeated calls never stack boxes.
		/// </summary>
		private void UpdateBauteilRendering(IBauteilBase bauteil, RenderedBauteilBase renderedBauteil)
		{
			GetColorSettings(bauteil, out var color, out var highlightColor, out var wireframeHighlighting);

			if (!mCurrentSelection.Contains(bauteil)) {
				renderedBauteil.Wireframe?.Remove();
				renderedBauteil.Wireframe = null;
				renderedBauteil.RenderObject.SetColor(color, 1.0 - BauteilOpacity);
				return;
			}

			if (wireframeHighlighting) {
				renderedBauteil.Wireframe?.Remove();
				// The box is built in world coordinates from Position to Position + Ausdehnung, so
				// its node needs no offset.
				var wireframe = mRenderer.CreateAxisAlignedLineBox(bauteil.Position, bauteil.Position + bauteil.Ausdehnung, highlightColor);
				var wireframeNode = mRenderer.CreateSceneNode();
				wireframeNode.AttachObject(wireframe);
				renderedBauteil.Wireframe = mRenderer.Add(wireframeNode);
				renderedBauteil.RenderObject.SetColor(color, 1.0 - BauteilOpacity);
			}
			else {
				renderedBauteil.Wireframe?.Remove();
				renderedBauteil.Wireframe = null;
				renderedBauteil.RenderObject.SetColor(highlightColor, 1.0 - BauteilOpacity);
			}
		}

		/// <summary>
		/// A null modified set updates everything. Otherwise Bauteile are filtered by themselves
		/// and positions by their owning Aufpunkt or Quelle. The link line and the redraw happen on
		/// every call that gets past the guard.
		/// </summary>
		public void UpdateColorsAndHighlighting(HashSet<Object> modified, bool updateVerteilungen = false, bool updateBauteile = true)
		{
			if (mCurrentProject == null || mRendererDisposed) {
				return;
			}
			var isModified = modified == null ? (Func<object, bool>)(o => true) : modified.Contains;

			// If any IPosition is selected, highlighting is per position; otherwise selecting an
			// Aufpunkt or Quelle highlights all of its spheres. Example: an Aufpunkt with three
			// positions selected lights all three, while one selected position lights only its own
			// sphere.
			var positionIsSelected = false;
			foreach (var o in mCurrentSelection) {
				if (o is IPosition) {
					positionIsSelected = true;
				}
			}

			UpdateVerbindungsLinie(App.WINDOW_MANAGER.Get<AufpunktPosQuellenPosWindow>());

			foreach (var entry in mRenderedBauteile) {
				if (isModified(entry.Key)) {
					if (updateBauteile) {
						UpdateBauteilRendering(entry.Key, entry.Value);
					}
				}
			}

			foreach (var entry in mRenderedAufpunktPositionen) {
				if (isModified(entry.Key.Aufpunkt)) {
					var color = App.SETTINGS.ColorAufpunkt;
					float scale = 1.0f;
					if ((positionIsSelected && mCurrentSelection.Contains(entry.Key.Position)) || (!positionIsSelected && mCurrentSelection.Contains(entry.Key.Aufpunkt))) {
						color = App.SETTINGS.ColorAufpunktHighlight;
						// A highlighted sphere is drawn at twice its size.
						scale = 2.0f;
					}
					entry.Value.SetColor(color, opacity: 0.3);
					entry.Value.Node.SetScale(scale, scale, scale);
				}
			}

			foreach (var entry in mRenderedQuellePositionen) {
				if (isModified(entry.Key.Quelle)) {
					var color = App.SETTINGS.ColorQuelle;
					float scale = 1.0f;
					if ((positionIsSelected && mCurrentSelection.Contains(entry.Key.Position)) || (!positionIsSelected && mCurrentSelection.Contains(entry.Key.Quelle))) {
						color = App.SETTINGS.ColorQuelleHighlight;
						scale = 2.0f;
					}
					entry.Value.SetColor(color, opacity: 0.3);
					entry.Value.Node.SetScale(scale, scale, scale);
				}
			}

			if (updateVerteilungen) {
				foreach (var entry in mRenderedVerteilungen) {
					// setColor here switches depth writes on only from 0.99 upward, so the default
					// opacity of 0.5 keeps them off.
					entry.Value.RenderObject.SetColor(new Color(1f, 1f, 1f, 1f), VerteilungOpacity);
				}
			}

			mRenderer.TriggerRedraw();
		}

		/// <summary>
		/// Builds a link cylinder as long as the from–to distance, green or red when highlighted,
		/// with alpha blending. It is rotated from the Z axis onto the link direction and then
		/// moved to the from point.
		/// </summary>
		private SceneNode CreateLineCylinder(IPosition fromPosition, IPosition toPosition, bool highlightedColor = false)
		{
			var node = mRenderer.CreateSceneNode();
			var from = new Vector(fromPosition.X, fromPosition.Y, fromPosition.Z);
			var to = new Vector(toPosition.X, toPosition.Y, toPosition.Z);
			var col = new Color(0.0f, 1.0f, 0.0f, 0.8f);
			if (highlightedColor) {
				col = new Color(1f, 0.2f, 0.2f, 0.8f);
			}
			var obj = mRenderer.CreateCylinder((from - to).GetLength(), 0.065, CreateMaterial(col, 0.7f, 0.3f, false));
			node.AttachObject(obj);
			var dir = (to - from).Normalize();
			// Example: from (0,0,0) to (1,0,0) gives axis (0,0,1)×(1,0,0) = (0,1,0) and angle
			// acos(0) = π/2, turning Z onto X.
			var up = new Vector(0, 0, 1);
			// If the link is parallel to Z, the cross product is zero; it then turns about X, by
			// 0 up or by pi down.
			var axis = up.CrossProduct(dir);
			axis = axis.GetLength() > 0 ? axis.Normalize() : new Vector(1, 0, 0);
			// Both vectors have unit length, so the dot product is the cosine and Acos yields 0 to
			// π.
			var angle = System.Math.Acos(dir.DotProduct(up));

			node.Rotate(ToMogreVector(axis), new Radian((float)angle));
			// Rotation comes first so it happens about the node's own origin; the translation then
			// places that origin at the from point.
			node.Translate(ToMogreVector(from));
			return node;
		}

		/// <summary>
		/// Duplicates are ignored. Children added during the recursion copy the parent's visibility
		/// at that moment, and the parent's visibility call afterwards sets the parent and its
		/// rendered children together. Requires a current project for its Sichtbereich.
		/// </summary>
		private void AddBauteilBase(IBauteilBase bauteil)
		{
			if (mRenderedBauteile.ContainsKey(bauteil)) {
				return;
			}
			var obj = AddBauteilRenderObject(bauteil);
			if (bauteil is IBauteil) {
				foreach (var u in ((IBauteil)bauteil).Unterbauteile) {
					AddBauteilBase(u);
				}
			}
			SetBauteilVisibility(bauteil, obj, mCurrentProject.CurrentSichtbereich);
		}

		/// <summary>
		/// Rebuilds rather than moves, so every Unterbauteil is recreated too.
		/// </summary>
		private void UpdateBauteilBase(IBauteilBase bauteil)
		{
			RemoveBauteilBase(bauteil);
			AddBauteilBase(bauteil);
		}

		/// <summary>
		/// Returns false if the Bauteil isn't rendered. Children are removed before the parent's
		/// own cube and line box.
		/// </summary>
		private bool RemoveBauteilBase(IBauteilBase bauteil)
		{
			if (!this.mRenderedBauteile.TryGetValue(bauteil, out var pair)) {
				return false;
			}
			if (bauteil is IBauteil) {
				foreach (var u in ((IBauteil)bauteil).Unterbauteile) {
					RemoveBauteilBase(u);
				}
			}

			pair.RenderObject.Remove();
			pair.Wireframe?.Remove();
			this.mRenderedBauteile.Remove(bauteil);
			return true;
		}

		/// <summary>
		/// Any value other than Added or Removed throws.
		/// </summary>
		private void AddRemoveBauteil(AddRemove change, IBauteilBase bauteil)
		{
			if (bauteil == null) {
				throw new ArgumentNullException(nameof(bauteil));
			}
			if (change == AddRemove.Added) {
				AddBauteilBase(bauteil);
			}
			else if (change == AddRemove.Removed) {
				RemoveBauteilBase(bauteil);
			}
			else {
				throw new ArgumentOutOfRangeException(nameof(change), $"Unbekannter Wert '{change}'.");
			}
		}

		/// <summary>
		/// The window hook is installed once, on the first call. Switching projects removes every
		/// render object, clears all maps and unsubscribes before building the new scene. With a
		/// null project the scene stays empty, but the bounding box and camera are still reset.
		/// </summary>
		public void SetProject(Project project)
		{
			if (!mNachweisWindowHooked) {
				var window = App.WINDOW_MANAGER.Get<AufpunktPosQuellenPosWindow>();
				window.IsVisibleChanged += (sender, evtArgs) => {
					UpdateVerbindungsLinie(window);
				};
				window.ViewUpdated += UpdateVerbindungsLinie;

				mNachweisWindowHooked = true;
			}
			if (mCurrentProject != null) {
				foreach (var entry in mRenderedBauteile) {
					entry.Value.RenderObject.Remove();
					entry.Value.Wireframe?.Remove();
				}
				mRenderedBauteile.Clear();

				foreach (var entry in mRenderedAufpunktPositionen) {
					entry.Value.Remove();
				}
				mRenderedAufpunktPositionen.Clear();

				foreach (var entry in mRenderedQuellePositionen) {
					entry.Value.Remove();
				}
				mRenderedQuellePositionen.Clear();

				foreach (var entry in mRenderedVerteilungen) {
					entry.Value.RenderObject.Remove();
				}
				mRenderedVerteilungen.Clear();

				if (mCurrentSichtbereichBox != null) {
					mCurrentSichtbereichBox.Remove();
				}
				mCurrentSichtbereichBox = null;

				mCurrentProject.ModificationFinished -= HandleProjectModified;
			}
			mCurrentProject = project;
			if (mCurrentProject != null) {
				foreach (var bauteil in mCurrentProject.Bauteile) {
					AddBauteilBase(bauteil);
				}
				foreach (var aufpunkt in mCurrentProject.Aufpunkte) {
					AddAufpunktPositionen(aufpunkt.Positionen);
				}
				foreach (var quelle in mCurrentProject.Quellen) {
					AddQuellePositionen(quelle.Positionen);
				}
				// Verteilungen without data get no quad here; they are built once a later
				// VerteilungChanged brings data.
				foreach (var verteilung in mCurrentProject.Verteilungen.Where(v => v.Daten != null)) {
					AddOrUpdateVerteilungRenderObject(verteilung);
				}
				UpdateSichtbereich(mCurrentProject.CurrentSichtbereich);
				// Subscribed only after the scene is built; the previous project was unsubscribed
				// above, so only one project notifies at a time.
				mCurrentProject.ModificationFinished += HandleProjectModified;
			}
			UpdateWorldBoundingBox();
			mRenderer.ResetCamera();
		}

		/// <summary>
		/// All existing links are removed first, then at most one is added: from the window's
		/// current Quelle position to its current position, and only while the window is visible
		/// and both are set.
		/// </summary>
		private void UpdateVerbindungsLinie(AufpunktPosQuellenPosWindow window)
		{
			if (mRendererDisposed)
			{ return; }

			foreach (var line in mRenderedLinks) {
				line.LinkLine.Remove();
			}
			mRenderedLinks.Clear();

			if (window != null && window.IsVisible && window.CurrentPosition != null && window.CurrentQuellePosition != null) {
				var line = CreateLineCylinder(window.CurrentQuellePosition.Position, window.CurrentPosition);
				mRenderedLinks.Add(new RenderedLink {
					LinkLine = mRenderer.Add(line)
				});
			}
		}

		/// <summary>
		/// Handles one finished modification sequence in a fixed order: Bauteil add/remove,
		/// geometry rebuilds, Aufpunkte and Quellen, then the bounding box (from Bauteile only),
		/// then Verteilungen, the Sichtbereich and finally highlighting.
		/// </summary>
		private void HandleProjectModified(IModificationSequence modifications)
		{
			foreach (var change in modifications.GetType<BauteilAddedRemoved>()) {
				// An Unterbauteil change carries both references; the Unterbauteil takes
				// precedence when set.
				AddRemoveBauteil(change.Change, change.Unterbauteil ?? (IBauteilBase)change.Bauteil);
			}
			foreach (var change in modifications.GetType<BauteilChanged>()) {
				// Only extent or position changes rebuild the cube; other Bauteil changes leave it
				// as it is.
				if (change.AusdehnungChanged || change.PositionChanged) {
					UpdateBauteilBase(change.Target);
				}
			}

			foreach (var change in modifications.GetType<AufpunktChanged>()) {
				if (change.Added) {
					AddAufpunktPositionen(change.Target.Positionen);
				}
				else if (change.Removed) {
					RemoveAufpunktPositionen(change.Target.Positionen);
				}
			}
			foreach (var change in modifications.GetType<AufpunktPositionChanged>()) {
				if (change.Added) {
					AddAufpunktPosition(change.Target);
				}
				else if (change.Removed) {
					RemoveAufpunktPosition(change.Target);
				}
				else {
					ApplyAufpunktPositionChanged(change);
				}
			}

			foreach (var change in modifications.GetType<QuelleChanged>()) {
				if (change.Added) {
					AddQuellePositionen(change.Target.Positionen);
				}
				else if (change.Removed) {
					RemoveQuellePositionen(change.Target.Positionen);
				}
			}
			// Unlike the Aufpunkt loop, UnspecificChange is checked even after Added or Removed;
			// after a removal the lookup finds nothing and nothing moves.
			foreach (var change in modifications.GetType<QuellePositionChanged>()) {
				if (change.Added) {
					AddQuellePosition(change.Target);
				}
				else if (change.Removed) {
					RemoveQuellePosition(change.Target);
				}
				if (change.UnspecificChange) {
					ApplyQuellePositionChanged(change);
				}
			}

			UpdateWorldBoundingBox();

			foreach (var change in modifications.GetType<VerteilungChanged>()) {
				// Data counts only when Daten is set and the width is positive. Example: a
				// DatenChange with DatenWidth 0 removes the quad, and a pure visibility change
				// only toggles it.
				var hasData = change.Target.Daten != null && change.Target.DatenWidth > 0;
				if ((change.DatenChange || change.Added) && hasData) {
					AddOrUpdateVerteilungRenderObject(change.Target);
				}
				else if (change.Removed || (change.DatenChange && !hasData)) {
					TryRemoveVerteilungRenderObject(change.Target);
				}
				else if (change.VisibilityChange) {
					UpdateVerteilungVisibility(change.Target);
				}
			}

			// Changes to Sichtbereiche other than the current one don't trigger a redraw of the
			// box.
			if (modifications.HasType<SichtbereichSelectionChanged>() || modifications.GetType<SichtbereichMinMaxChanged>().Any(sb => sb.Sichtbereich == mCurrentProject.CurrentSichtbereich)) {
				UpdateSichtbereich(mCurrentProject.CurrentSichtbereich);
			}

			if (modifications.HasType<PositionChanged>()) {
				UpdateColorsAndHighlighting(null, updateBauteile : false);
			}
		}

		/// <summary>
		/// Replaces the line box, drawing none for a null Sichtbereich, and then recomputes the
		/// visibility of every Bauteil.
		/// </summary>
		private void UpdateSichtbereich(ISichtbereich sb)
		{
			if (mCurrentSichtbereichBox != null) {
				mCurrentSichtbereichBox.Remove();
				mCurrentSichtbereichBox = null;
			}
			if (sb != null) {
				var box = mRenderer.CreateAxisAlignedLineBox(sb.Min, sb.Max, new Color(1f, 0.5f, 0.5f, 1f));
				var node = mRenderer.CreateSceneNode();
				node.AttachObject(box);
				mCurrentSichtbereichBox = mRenderer.Add(node);
			}

			// Dictionary order doesn't matter: a child visited before its parent is overwritten
			// when the parent sets its children, and one visited after copies the parent's new
			// state.
			foreach (var bauteilEntry in mRenderedBauteile) {
				SetBauteilVisibility(bauteilEntry.Key, bauteilEntry.Value, sb);
			}
		}

		private void SetBauteilVisibility(IBauteilBase bauteil, RenderedBauteilBase ro, ISichtbereich sb)
		{
			// Sub-parts follow their parent through the overload below; one added alone takes the
			// parent's current visibility here.
			if (bauteil is IUnterbauteil) {
				if (mRenderedBauteile.TryGetValue(((IUnterbauteil)bauteil).Parent, out var parent)) {
					ro.RenderObject.Visible = parent.RenderObject.Visible;
				}
				return;
			}
			if (sb == null) {
				SetBauteilVisibility(bauteil, ro, visible: true);
			}
			else {
				SetBauteilVisibility(bauteil, ro, bauteil.OverlapsAABB(sb.Min, sb.Max));
			}
		}

		/// <summary>
		/// Sets the Bauteil and each of its rendered Unterbauteile; a null Unterbauteile list is
		/// tolerated.
		/// </summary>
		private void SetBauteilVisibility(IBauteilBase bauteil, RenderedBauteilBase ro, bool visible)
		{
			ro.RenderObject.Visible = visible;
			if (bauteil is IBauteil) {
				var unterbauteile = ((IBauteil)bauteil).Unterbauteile;
				if (unterbauteile != null) {
					foreach (var unterbauteil in unterbauteile) {
						if (this.mRenderedBauteile.TryGetValue(unterbauteil, out ro)) {
							ro.RenderObject.Visible = visible;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only Verteilungen with a quad are touched; for the others, the flag is applied when
		/// their quad is built.
		/// </summary>
		private void UpdateVerteilungVisibility(IVerteilung verteilung)
		{
			if (mRenderedVerteilungen.TryGetValue(verteilung, out var renderedVerteilung)) {
				renderedVerteilung.RenderObject.Visible = verteilung.Visible;
			}
		}

		private void TryRemoveVerteilungRenderObject(IVerteilung verteilung)
		{
			if (mRenderedVerteilungen.TryGetValue(verteilung, out var renderedVerteilung)) {
				renderedVerteilung.RenderObject.Remove();
				mRenderedVerteilungen.Remove(verteilung);
			}
		}

		/// <summary>
		/// Always rebuilds. The data is mapped through a ColorMapper into an image and then a
		/// texture, placed on a quad from X, Y, Z to that point plus the dimension vector. Callers
		/// must ensure Daten is non-null.
		/// </summary>
		private void AddOrUpdateVerteilungRenderObject(IVerteilung verteilung)
		{
			TryRemoveVerteilungRenderObject(verteilung);

			var renderedVerteilung = new RenderedVerteilung();
			renderedVerteilung.Image = verteilung.Daten.ArrayToImage(verteilung.DatenWidth, new ColorMapper());
			renderedVerteilung.Texture = renderedVerteilung.Image.ImageToTexture();

			var from = new Vector(verteilung.X, verteilung.Y, verteilung.Z);
			var to = from + verteilung.GetDimensionVector();

			var obj = mRenderer.CreateAxisAlignedQuad(renderedVerteilung.Texture, from, to, out var material);
			// Registered with the render object so later SetColor calls reuse the same depth-write
			// rule.
			Action<Color, double> setColor = (c, o) => {
				material.SetAmbient(c.R, c.G, c.B);
				material.SetDepthWriteEnabled(o >= 0.99);
			};
			setColor(new Color(1f, 1f, 1f, 1f), VerteilungOpacity);

			var node = mRenderer.CreateSceneNode();
			node.AttachObject(obj);

			renderedVerteilung.RenderObject = mRenderer.Add(node, setColor);
			renderedVerteilung.RenderObject.Visible = verteilung.Visible;
			mRenderedVerteilungen.Add(verteilung, renderedVerteilung);
		}

		/// <summary>
		/// Only an unspecific change moves the sphere, and only its position; colour and scale are
		/// left for UpdateColorsAndHighlighting.
		/// </summary>
		private void ApplyAufpunktPositionChanged(AufpunktPositionChanged change)
		{
			if (!change.UnspecificChange) {
				return;
			}
			if (mRenderedAufpunktPositionen.TryGetValue(change.Target, out var mov)) {
				mov.Node.Position = ToMogreVector(change.Target.Position);
				mRenderer.TriggerRedraw();
			}
		}

		/// <summary>
		/// Dispatches on the change's Added or Removed value; any other value throws.
		/// </summary>
		private void ApplyAddRemove<TChange>(TChange change, Action<TChange> addAction, Action<TChange> removeAction) where TChange : IAddRemoveChange
		{
			if (change.Change == AddRemove.Added) {
				addAction(change);
			}
			else if (change.Change == AddRemove.Removed) {
				removeAction(change);
			}
			else {
				throw new ArgumentOutOfRangeException(nameof(change), $"Unbekannter Wert '{change}'.");
			}
		}

		private void AddAufpunktPositionen(IEnumerable<IAufpunktPosition> positionen)
		{
			foreach (var position in positionen) {
				AddAufpunktPosition(position);
			}
		}

		/// <summary>
		/// Ignores positions already rendered. Builds a 0.2 sphere on a child node, and the root
		/// node carries the position.
		/// </summary>
		private void AddAufpunktPosition(IAufpunktPosition pos)
		{
			if (mRenderedAufpunktPositionen.ContainsKey(pos)) {
				return;
			}
			var material = CreateMaterial(App.SETTINGS.ColorAufpunkt);
			var objRootNode = mRenderer.CreateSceneNode();
			var objNode = mRenderer.CreateSphere(0.2f, material, pos);
			objNode.GetAttachedObject(0).RenderQueueGroup = 55;
			objRootNode.AddChild(objNode);
			objRootNode.Position = ToMogreVector(pos.Position);
			mRenderedAufpunktPositionen.Add(pos,mRenderer.Add(objRootNode, GetColorSetter(material)));
		}

		private void RemoveAufpunktPositionen(IEnumerable<IAufpunktPosition> positionen)
		{
			foreach (var position in positionen) {
				RemoveAufpunktPosition(position);
			}
		}

		/// <summary>
		/// Positions without a sphere are ignored.
		/// </summary>
		private void RemoveAufpunktPosition(IAufpunktPosition position)
		{
			if (!mRenderedAufpunktPositionen.TryGetValue(position, out var mov)) {
				return;
			}
			mov.Remove();
			mRenderedAufpunktPositionen.Remove(position);
		}

		private void ApplyQuellePositionChanged(QuellePositionChanged change)
		{
			if (mRenderedQuellePositionen.TryGetValue(change.Target, out var mov)) {
				mov.Node.Position = new Vector3((float)change.Target.Position.X, (float)change.Target.Position.Y, (float)change.Target.Position.Z);
				mRenderer.TriggerRedraw();
			}
		}

		private void AddQuellePositionen(IEnumerable<IQuellePosition> positionen)
		{
			foreach (var position in positionen) {
				AddQuellePosition(position);
			}
		}

		/// <summary>
		/// Same build steps as for Aufpunkt positions, but with the Quelle colour.
		/// </summary>
		private void AddQuellePosition(IQuellePosition pos)
		{
			if (mRenderedQuellePositionen.ContainsKey(pos)) {
				return;
			}
			var material = CreateMaterial(App.SETTINGS.ColorQuelle);
			var objRootNode = mRenderer.CreateSceneNode();
			var objNode = mRenderer.CreateSphere(0.2f, material, pos);
			objNode.GetAttachedObject(0).RenderQueueGroup = 55;
			objRootNode.AddChild(objNode);
			objRootNode.Position = new Vector3((float)pos.Position.X, (float)pos.Position.Y, (float)pos.Position.Z);
			mRenderedQuellePositionen.Add(pos, mRenderer.Add(objRootNode, GetColorSetter(material)));
		}

		private void RemoveQuellePositionen(IEnumerable<IQuellePosition> positionen)
		{
			foreach (var position in positionen) {
				RemoveQuellePosition(position);
			}
		}

		private void RemoveQuellePosition(IQuellePosition pos)
		{
			if (!mRenderedQuellePositionen.TryGetValue(pos, out var mov)) {
				return;
			}
			mov.Remove();
			mRenderedQuellePositionen.Remove(pos);
		}

		/// <summary>
		/// Union of both corners of every rendered Bauteil; with none, a default BoxVolume is used.
		/// The renderer is only updated when the box differs, and the return value reports that.
		/// Example: one Bauteil at (1,2,0) with Ausdehnung (3,1,2) gives Min (1,2,0) and Max
		/// (4,3,2).
		/// </summary>
		private bool UpdateWorldBoundingBox()
		{
			var vol = new BoxVolume();
			if (mRenderedBauteile.Count > 0) {
				// Starting at the extremes lets the first Extend set both Min and Max.
				vol.Min = new Vector(double.MaxValue, double.MaxValue, double.MaxValue);
				vol.Max = new Vector(double.MinValue, double.MinValue, double.MinValue);
				foreach (var bauteil in mRenderedBauteile.Keys) {
					vol.Extend(bauteil.Position);
					vol.Extend(bauteil.Position + bauteil.Ausdehnung);
				}
			}
			if (!vol.Equals(mRenderer.WorldBoundingBox)) {
				mRenderer.UpdateWorldBoundingBox(vol.Min, vol.Max);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The cast from double to float drops precision for large coordinates.
		/// </summary>
		private static Vector3 ToMogreVector(IPosition position) => new Vector3((float)position.X, (float)position.Y, (float)position.Z);

		private static Vector3 ToMogreVector(Vector vector) => new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);

		private static Vector FromMogreVector(Vector3 vector) => new Vector(vector.x, vector.y, vector.z);
	}
}
