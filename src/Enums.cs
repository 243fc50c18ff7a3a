namespace Dalsavex.WelmeTix.Diagramming
{
    /// <summary>
    /// Summary description for LineDirection.
    /// </summary>
    public enum LineDirection
    {
        /// <summary>
        /// Undefined is -1 so that every real direction keeps a zero-based value.
        /// </summary>
        Undefined = -1,
        Up = 0,
        Down = 1
    }

    /// <summary>
    /// Summary description for LineType
    /// </summary>
    public enum LineType
    {
        /// <summary>
        /// The string values are the names passed to the drawing engine; renaming one changes what
        /// the engine receives.
        /// </summary>
        [StringValue("undefined")]
        Undefined = -1,
        //this value is the default which results in a direct line being drawn between 2 diagram nodes 
        [StringValue("direct")]
        Direct = 0,
        //tells the engine to draw a right-angled line
        [StringValue("right")]
        RightAngle = 1
    }

    /// <summary>
    /// Summary description for LineDecoration
    /// </summary>
    public enum LineDecoration
    {
        Undefined = -1,
        Solid = 0,
        Dotted = 1
    }

    /// <summary>
    /// Summary description for TextPosition
    /// </summary>
    public enum TextPosition
    {
        BelowImage = 0,
        CenteredOnImage = 1
    }

    /// <summary>
    /// Summary description for CallBackType
    /// </summary>
    public enum CallBackType
    {
        // These are the types of values that we can retrieve the user input from callback
        NodeBeingRepositioned = 0,
        NodeDoubleClicked = 1,
        CheckingNodeStatuses = 2,
        NodeDetailsClicked = 3,
        NodeDeleted = 4,
        /// <summary>
        /// The value 5 is skipped, so these numbers cannot be used as a dense array index.
        /// </summary>
        Undefined = 6,
        DiagramInitialized = 7
    }

    /// <summary>
    /// Summary description for ExecutingEvent
    /// </summary>
    public enum ExecutingEvent
    {
        /// <summary>
        /// Here DiagramInitialized is 5, while in CallBackType it is 7, so members of the two enums
        /// cannot be cast into each other by number.
        /// </summary>
        [StringValue("StatusElapsed")]
        StatusElapsed = 0,
        [StringValue("DoubleClicked")]
        DoubleClicked = 1,
        [StringValue("Repositioned")]
        Repositioned = 2,
        [StringValue("DetailsClicked")]
        DetailsClicked = 3,
        [StringValue("DeleteClicked")]
        DeleteClicked = 4,
        [StringValue("DiagramInitialized")]
        DiagramInitialized = 5
    }

    /// <summary>
    /// Summary description for DateInterval
    /// </summary>
    public enum DateInterval
    {
        /// <summary>
        /// This has the same members and numbers as the DateInterval in the Utilities namespace,
        /// but the two are separate types.
        /// </summary>
        Year = 0,
        Month = 1,
        Weekday = 2,
        Day = 3,
        Hour = 4,
        Minute = 5,
        Second = 6
    }
}
