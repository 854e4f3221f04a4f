namespace RighteousAxe
{
     //This class defines a set of imperative text alignments.
     internal enum TextAlignment
     {
         TopLeft,
         MiddleLeft,
         BottomLeft,
         TopCenter,
         MiddleCenter,
         BottomCenter,
         TopRight,
         MiddleRight,
         BottomRight
     }
}
