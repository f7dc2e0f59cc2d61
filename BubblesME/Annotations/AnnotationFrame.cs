/*
 * Builds and maintains the flat extruded frame shown behind an annotation. Resize stores the frame
 * size and SetBackgroundIndex picks a shape; both lead to SetBackgroundShape. SetBackgroundShape
 * generates an outer border mesh and an inner background mesh with CreateRectangleShape or
 * CreateArrowShape, then uses CSG subtraction to hollow the border into a ring around the
 * background. Colours and visibility are passed to the AnnotationBackground child. The stored
 * colours and size are reapplied whenever the shape changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Parabox.CSG;

namespace Annotations
{
	public class AnnotationFrame : MonoBehaviour
	{
		/// <summary>
		/// Child holding the Border and Background objects whose meshes, colours and visibility are
		/// driven here; Init uses it directly, while the public setters skip their work when it is
		/// null.
		/// </summary>
		[SerializeField]
		AnnotationBackground Background;
		bool CurrentlyShowingBackground = true;
		bool CurrentlyShowingBorder = true;

		public int BackgroundIndex { get; private set; }
		public BackgroundShape BackgroundShape { get; private set; }
		public Color BackgroundColor { get; private set; }
		public Color BorderColor { get; private set; }

		/// <summary>
		/// Last size given to Resize; both stay zero until then, so the shape built in Awake has
		/// zero extent.
		/// </summary>
		float CurrentFrameWidth;
		float CurrentFrameHeight;

		void Awake()
		{
			Init();
		}

		void Init(int backgroundIndex = 0)
		{
			Background.Init();

			SetBackgroundShape();
		}

		/// <summary>
		/// Stores the size so later shape changes can rebuild at the same dimensions, then
		/// regenerates both meshes.
		/// </summary>
		public void Resize(float width, float height, float buffer = 0)
		{
			CurrentFrameWidth = width;
			CurrentFrameHeight = height;

			if (Background != null)
			{
				SetBackgroundShape();
			}
		}

		public void SetBackgroundIndex(int index)
		{
			if (BackgroundIndex != index)
			{
				// The background's visibility is captured here and reapplied to both background
				// and border once the rebuild is done.
				bool showingBorder = CurrentlyShowingBackground;
				ShowBackground(false);
				ShowBorder(false);

				BackgroundIndex = index;

				// The index is cast straight to the enum, so index values follow the enum's
				// declared order.
				BackgroundShape = (BackgroundShape)BackgroundIndex;

				// Both arrow shapes get the same geometry, with the tip toward +x, so ArrowLeft is
				// produced by turning the meshes 180 degrees about the vertical axis.
				if (BackgroundShape == BackgroundShape.ArrowLeft)
				{
					Background.Background.transform.localRotation = Quaternion.Euler(0, 180, 0);
					Background.Border.transform.localRotation = Quaternion.Euler(0, 180, 0);
				}
				else
				{
					Background.Background.transform.localRotation = Quaternion.identity;
					Background.Border.transform.localRotation = Quaternion.identity;
				}

				// Rebuilds only once a nonzero size exists; before the first Resize, the new shape
				// is not generated here.
				if (CurrentFrameWidth != 0 && CurrentFrameHeight != 0)
				{
					Resize(CurrentFrameWidth, CurrentFrameHeight);
				}

				SetBackgroundColor(BackgroundColor);
				SetBorderColor(BorderColor);
				ShowBackground(showingBorder);
				ShowBorder(showingBorder);
			}
		}

		public void SetBackgroundColor(Color c)
		{
			if (Background != null)
			{
				BackgroundColor = c;
				Background.SetBackgroundColor(c);
			}
		}

		public void SetBorderColor(Color c)
		{
			if (Background != null)
			{
				BorderColor = c;
				Background.SetBorderColor(c);
			}
		}

		public void ShowBackground(bool show = true)
		{
			if (Background != null)
			{
				CurrentlyShowingBackground = show;
				Background.Background.gameObject.SetActive(show);
			}
		}

		public void ShowBorder(bool show = true)
		{
			if (Background != null)
			{
				CurrentlyShowingBorder = show;
				Background.Border.gameObject.SetActive(show);
			}
		}

		void SetBackgroundShape()
		{
			// The world rotation is saved and cleared so that the meshes are built and subtracted
			// axis-aligned; it is restored at the end.
			Quaternion border_rotation = Background.Border.transform.rotation;
			Background.Border.transform.rotation = Quaternion.identity;
			Background.Background.transform.rotation = Quaternion.identity;

			Mesh border_model = null;
			Mesh background_model = null;

			switch (BackgroundShape)
			{
				case BackgroundShape.Rectangle:
					// The first argument sets the extent along z and the second along x. Height 1
					// and width 2 give a 1 by 2 border and a 0.945 by 1.945 background, leaving a
					// 0.0275 rim per side.
					border_model = CreateRectangleShape(CurrentFrameHeight, CurrentFrameWidth, 0.03f);
					background_model = CreateRectangleShape(CurrentFrameHeight - 0.055f, CurrentFrameWidth - 0.055f, 0.03f);
					break;

				case BackgroundShape.ArrowLeft:
				case BackgroundShape.ArrowRight:
					// Stem width is 70 percent of the height but at least 0.5. For height 0.5:
					// stem width 0.5, stem length max(0.5, 0.8) = 0.8, tip width 0.4.
					float arrow_stem_width = Mathf.Max(CurrentFrameHeight * 0.7f, 0.5f);
					float arrow_stem_length = Mathf.Max(CurrentFrameHeight, arrow_stem_width * 1.6f);
					float arrow_tip_width = arrow_stem_length / 2f;
					// Because arrow_tip_width is passed as the tip length below, stem plus tip
					// spans exactly the frame width plus the buffer.
					float arrow_stem_fill = CurrentFrameWidth - arrow_tip_width + Background.FrameWidthBuffer;
					float arrow_tip_length = arrow_stem_length - 0.12f;
					float arrow_background_tip_width = arrow_tip_length / 2f;
					float arrow_background_stem_width = arrow_stem_width - 0.055f;
					// The inner arrow's total length is 0.08 less than the outer one's; since the
					// arrow is centred, this leaves 0.04 at each end.
					float arrow_background_stem_fill = CurrentFrameWidth - (arrow_background_tip_width) - 0.08f + Background.FrameWidthBuffer;
					// arrow_stem_length becomes the tip's base width and arrow_tip_width becomes
					// its length, so height 0.5 gives a tip 0.8 across and 0.4 long. The
					// background's depth of 0.04 exceeds the border's 0.03, so the cutter reaches
					// past the border's underside.
					border_model = CreateArrowShape(arrow_stem_width, arrow_stem_fill, arrow_stem_length, arrow_tip_width, 0.03f);
					background_model = CreateArrowShape(arrow_background_stem_width, arrow_background_stem_fill, arrow_tip_length, arrow_background_tip_width, 0.04f);
					break;
			}

			Background.Border.mesh = border_model;
			Background.Background.mesh = background_model;

			var border_pos = Background.Border.transform.position;
			var background_pos = Background.Background.transform.position;

			// Both objects are moved to the origin so the subtraction sees the two meshes in one
			// shared frame; their positions are put back afterwards.
			Background.Border.transform.position = Vector3.zero;
			Background.Background.transform.position = Vector3.zero;

			// Removing the background volume from the border volume leaves only the outline ring,
			// which replaces the border mesh.
			Model border = CSG.Subtract(Background.Border.gameObject, Background.Background.gameObject);
			Background.Border.mesh = border.mesh;

			Background.Border.transform.position = border_pos;
			Background.Background.transform.position = background_pos;

			Background.Border.transform.rotation = border_rotation;
			Background.Background.transform.rotation = border_rotation;
		}

		/// <summary>
		/// Builds a closed box centred on the origin. Vertices 0 to 3 are the top face at y zero,
		/// and vertices 4 to 7 are the same corners lowered by depth. Each face is two triangles;
		/// width runs along z and length along x.
		/// </summary>
		public Mesh CreateRectangleShape(float width, float length, float depth)
		{
			Mesh rectMesh = new Mesh();

			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();

			float halfWidth = width / 2;
			float halfLength = length / 2;
			Vector3 origin = Vector3.zero;

			vertices.Add(origin + (halfWidth * Vector3.back) + (halfLength * Vector3.right)); //top left
			vertices.Add(origin + (halfWidth * Vector3.forward) + (halfLength * Vector3.right)); // bottom left
			vertices.Add(vertices[0] + (length * Vector3.left)); // top right
			vertices.Add(vertices[1] + (length * Vector3.left)); // bottom right
			vertices.Add(vertices[0] + (depth * Vector3.down));
			vertices.Add(vertices[1] + (depth * Vector3.down));
			vertices.Add(vertices[2] + (depth * Vector3.down));
			vertices.Add(vertices[3] + (depth * Vector3.down));

			// top
			triangles.Add(0);
			triangles.Add(2);
			triangles.Add(3);

			triangles.Add(0);
			triangles.Add(3);
			triangles.Add(1);

			// bottom
			triangles.Add(7);
			triangles.Add(6);
			triangles.Add(4);

			triangles.Add(7);
			triangles.Add(4);
			triangles.Add(5);

			// right
			triangles.Add(6);
			triangles.Add(7);
			triangles.Add(3);

			triangles.Add(6);
			triangles.Add(3);
			triangles.Add(2);

			// left
			triangles.Add(4);
			triangles.Add(0);
			triangles.Add(1);

			triangles.Add(4);
			triangles.Add(1);
			triangles.Add(5);

			// back
			triangles.Add(6);
			triangles.Add(2);
			triangles.Add(0);

			triangles.Add(6);
			triangles.Add(0);
			triangles.Add(4);

			// front
			triangles.Add(3);
			triangles.Add(7);
			triangles.Add(5);

			triangles.Add(3);
			triangles.Add(5);
			triangles.Add(1);

			rectMesh.vertices = vertices.ToArray();
			rectMesh.triangles = triangles.ToArray();

			return rectMesh;
		}

		/// <summary>
		/// Builds a prism arrow pointing toward +x. The box stem (vertices 0 to 7) runs from the
		/// left end to tipBase. The triangular tip (8 to 13) has its base edge at tipBase and its
		/// apex tipLength further right.
		/// </summary>
		public Mesh CreateArrowShape(float stemWidth, float stemLength, float tipWidth, float tipLength, float depth)
		{
			Mesh arrowMesh = new Mesh();

			float totalLength = stemLength + tipLength;
			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();

			// Stem
			vertices = new List<Vector3>();
			triangles = new List<int>();

			// Shifting the start left by half the total length centres the arrow; for example, a
			// stem of 1.2 and a tip of 0.4 run from x -0.8 to 0.8.
			Vector3 origin = Vector3.zero - (totalLength / 2 * Vector3.right);
			float halfStemWidth = stemWidth / 2;

			vertices.Add(origin + (halfStemWidth * Vector3.back)); // top left
			vertices.Add(origin + (halfStemWidth * Vector3.forward)); // bottom left
			vertices.Add(vertices[0] + (stemLength * Vector3.right)); // top right
			vertices.Add(vertices[1] + (stemLength * Vector3.right)); // bottom right
			vertices.Add(vertices[0] + (depth * Vector3.down));
			vertices.Add(vertices[1] + (depth * Vector3.down));
			vertices.Add(vertices[2] + (depth * Vector3.down));
			vertices.Add(vertices[3] + (depth * Vector3.down));

			// top
			triangles.Add(0);
			triangles.Add(1);
			triangles.Add(3);

			triangles.Add(0);
			triangles.Add(3);
			triangles.Add(2);

			// bottom
			triangles.Add(4);
			triangles.Add(6);
			triangles.Add(7);

			triangles.Add(4);
			triangles.Add(7);
			triangles.Add(5);

			// left
			triangles.Add(1);
			triangles.Add(5);
			triangles.Add(7);

			triangles.Add(1);
			triangles.Add(7);
			triangles.Add(3);

			// right
			triangles.Add(0);
			triangles.Add(2);
			triangles.Add(6);

			triangles.Add(0);
			triangles.Add(6);
			triangles.Add(4);

			// back
			triangles.Add(0);
			triangles.Add(4);
			triangles.Add(5);

			triangles.Add(0);
			triangles.Add(5);
			triangles.Add(1);

			// front
			triangles.Add(3);
			triangles.Add(7);
			triangles.Add(6);

			triangles.Add(3);
			triangles.Add(6);
			triangles.Add(2);

			// Tip
			Vector3 tipOrigin = Vector3.zero;
			float halfTipWidth = tipWidth / 2;
			Vector3 tipBase = origin + (stemLength * Vector3.right);

			// Tip vertices begin at index 8, after the eight stem vertices, which the triangle
			// indices below depend on.
			vertices.Add(tipBase + (halfTipWidth * Vector3.forward)); // bottom
			vertices.Add(tipBase + (halfTipWidth * Vector3.back)); // top
			vertices.Add(tipBase + (tipLength * Vector3.right));
			vertices.Add(vertices[8] + (depth * Vector3.down));
			vertices.Add(vertices[9] + (depth * Vector3.down));
			vertices.Add(vertices[10] + (depth * Vector3.down));

			// top and bottom
			triangles.Add(8);
			triangles.Add(10);
			triangles.Add(9);

			triangles.Add(11);
			triangles.Add(12);
			triangles.Add(13);

			// left
			triangles.Add(9);
			triangles.Add(10);
			triangles.Add(13);

			triangles.Add(9);
			triangles.Add(13);
			triangles.Add(12);

			// right
			triangles.Add(8);
			triangles.Add(11);
			triangles.Add(13);

			triangles.Add(8);
			triangles.Add(13);
			triangles.Add(10);

			// back
			triangles.Add(8);
			triangles.Add(9);
			triangles.Add(12);

			triangles.Add(8);
			triangles.Add(12);
			triangles.Add(11);

			arrowMesh.vertices = vertices.ToArray();
			arrowMesh.triangles = triangles.ToArray();

			return arrowMesh;
		}
	}
}
