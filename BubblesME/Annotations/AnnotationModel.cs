/*
 * Holds an annotation's text, size and zoom, which default to "Text", 24 and 1.
 */
namespace Annotations
{
    public class AnnotationModel
    {
        public string Text { get; set; }
        public float Size { get; set; }
        public float Zoom { get; set; }


        public AnnotationModel()
        {
            Text = "Text";
            Size = 24;
            Zoom = 1;
        }

    }
}
