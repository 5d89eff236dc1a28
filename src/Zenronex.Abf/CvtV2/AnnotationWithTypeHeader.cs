namespace Zenronex.Abf.CvtV2
{
    /// <summary>
    /// An annotation read from an ABF file: its type string, its header (title) and the object.
    /// </summary>
    public interface IAnnotationWithTypeHeader
    {
        string TypeString { get; }
        string Header { get; }
        object AnnotObj { get; }
    }

    public class AnnotationWithTypeHeader : IAnnotationWithTypeHeader
    {
        public AnnotationWithTypeHeader(string typeString, string header, object annotObj)
        {
            TypeString = typeString;
            Header = header;
            AnnotObj = annotObj;
        }

        public string TypeString { get; }
        public string Header { get; }
        public object AnnotObj { get; }
    }
}
