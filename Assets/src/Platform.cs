using UnityEngine;

/// <summary>  
/// platforms should be set to the platforms we export our game into.  
/// </summary>  
public enum Platform {  
    /// <summary>
    /// Target platforms the project is exported to.
    /// </summary>
    Apple,  
    Android,  
    Windows  
}
