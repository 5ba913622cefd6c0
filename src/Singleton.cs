using UnityEngine;

/// <summary>
/// Instance is looked up in the scene on first use and then cached. Nothing here creates an
/// instance or removes duplicates.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // Unity's == also treats a destroyed object as null, so a destroyed cache triggers a
            // new search.
            if (instance == null)
            {
                //If the current instance is null then try to find something of the specified type in the scene
                instance = (T)FindObjectOfType(typeof(T));

                //If it still equals null then there isn't and object in the scene of the specified type
                if (instance == null)
                    Debug.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
            }

            //Return the instance, if we found in in the scene then it will have been set to the instance
            return instance;
        }
    }

    //Returns whether the instance exists, useful for clean-up checks and etc
    public static bool InstanceExists
    {
        get
        {
            // This only checks the cache and never searches the scene.
            if (instance)
                return true;

            return false;
        }
    }
}
