/*
 * Creates the Main singleton when the scene starts and calls its Start.
 */
using UnityEngine;

/*
 * Start singletons
 */
public class Init : MonoBehaviour
{
    #region Methods

    void Start()
    {
        Main xMain = Singleton<Main>.Instance;
        xMain.Start();
    }

    void Update()
    {
    }
    #endregion
}
