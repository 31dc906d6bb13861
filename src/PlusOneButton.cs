/*
 * Wraps a Java plus-one button handler from the plugin. The constructor copies the C# params into
 * a Java PlusOneParams object and creates the handler with the url. The other methods forward add,
 * remove and reinitialize calls to it. Off Android, each call does nothing and no Java objects are
 * created.
 */
using UnityEngine;

public class PlusOneButton  {

    private AndroidJavaObject goolgePlusHandler;

    private AndroidJavaObject plusOneParamsJava;

	/// <summary>
	/// toJavaObject runs before the platform check but returns null off Android, so both fields
	/// stay null there.
	/// </summary>
	public PlusOneButton( string url, PlusOneParams plusOneParams) {
        plusOneParamsJava = toJavaObject(plusOneParams);
        if (Application.platform == RuntimePlatform.Android) {
		    goolgePlusHandler = new AndroidJavaObject("com.evnefen.unity.plugin.plusone.PlusOneHandler", url, plusOneParamsJava);
        }
	}

    public void addToScreen() {
        if (Application.platform == RuntimePlatform.Android) {
            goolgePlusHandler.Call("createPlusOneButton");
        }
    }

    public void removeFromScreen() {
        if (Application.platform == RuntimePlatform.Android) {
            goolgePlusHandler.Call("removePlusOneButton");
        }
    }

    public void reinitialize() {
        if (Application.platform == RuntimePlatform.Android) {
            goolgePlusHandler.Call("reinitializePlusOneButton");
        }
    }

    /// <summary>
    /// Copies X, Y, Size and Annotation through the Java setters in that order.
    /// </summary>
    private AndroidJavaObject toJavaObject(PlusOneParams plusOneParams) {
        if (Application.platform == RuntimePlatform.Android) {

            AndroidJavaObject plusOneParamsJava = new AndroidJavaObject("com.evnefen.unity.plugin.plusone.PlusOneParams");

            plusOneParamsJava.Call("setX", plusOneParams.X);
            plusOneParamsJava.Call("setY", plusOneParams.Y);
            plusOneParamsJava.Call("setSize", plusOneParams.Size);
            plusOneParamsJava.Call("setAnnotation", plusOneParams.Annotation);

            return plusOneParamsJava;
        }

        return null;
    }
}

/// <summary>
/// Plain settings copied into the Java object. Size and Annotation are ints, and the constants
/// below are their named values.
/// </summary>
public class PlusOneParams {

    public PlusOneParams() {
       
    }

    // Constants
    public const int SIZE_SMALL = 0;
    public const int SIZE_MEDIUM = 1;
    public const int SIZE_TALL = 2;
    public const int SIZE_STANDARD = 3;

    public const int ANNOTATION_NONE = 0;
    public const int ANNOTATION_BUBBLE = 1;
    public const int ANNOTATION_INLINE = 2;

    public int X { set; get; }

    public int Y { set; get; }

    public int Size { set; get; }

    public int Annotation { set; get; }

}
