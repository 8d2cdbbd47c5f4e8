/*
 * Routes TouchScript touch events into a Trail2D: a single-finger begin starts or moves the trail,
 * moves extend it while it is alive, and an end turns it off. Handlers attach in OnEnable and
 * detach in OnDisable, only when TouchManager.Instance exists.
 */
using UnityEngine;
using TouchScript;

public class Trail2DInput : MonoBehaviour
{
   public Trail2D Trail = null;

   private void Start()
   {
      Singleton<Main>.Instance.Start();
   }

   void Update()
   {

   }

   void OnEnable()
	{
      if (TouchManager.Instance != null)
      {
         TouchManager.Instance.TouchesBegan += OnTouchBegin;
         TouchManager.Instance.TouchesMoved += OnTouchMove;
         TouchManager.Instance.TouchesEnded += OnTouchEnd;
      }
	}

   void OnDisable()
	{
      if (TouchManager.Instance != null)
      {
         TouchManager.Instance.TouchesBegan -= OnTouchBegin;
         TouchManager.Instance.TouchesEnded -= OnTouchEnd;
         TouchManager.Instance.TouchesMoved -= OnTouchMove;
      }
	}

   private void OnTouchBegin(object _Send, TouchEventArgs _Args)
   {
      if(Trail != null && _Args.Touches.Count == 1)
      {
         var screenPosition = _Args.Touches[0].Position;
         // Mirrors y against the screen height, e.g. y=100 on a 1080-pixel screen becomes 980.
         screenPosition.y = UnityEngine.Screen.height - screenPosition.y;

         // Starts a new trail when none is alive or the last one is fading out, so a second
         // touch-begin moves a running trail instead of restarting it.
         if(!Trail.IsAlive() || Trail.IsFinishing())
         {
            Trail.On();
         }
         Trail.Move(screenPosition, -1);
      }
   }
   
   private void OnTouchEnd(object _Send, TouchEventArgs _Args)
   {
      if(Trail != null && Trail.IsAlive())
      {
         // Runs on any touch end while the trail is alive, even if other fingers remain down.
         Trail.Off(false);
      }
   }
   
   private void OnTouchMove(object _Send, TouchEventArgs _Args)
   {
      if(Trail != null && Trail.IsAlive())
      {
         // Reads only the first touch; the touch count is not checked here.
         var screenPosition = _Args.Touches[0].Position;
         screenPosition.y = UnityEngine.Screen.height - screenPosition.y;
         Trail.Move(screenPosition, -1);
      }
   }
}
