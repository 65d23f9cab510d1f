/*
 * Serializable menu entry pairing an icon and label with a UXML page.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Demo{
   
   [System.Serializable]
   public class DemoPages{
      public Texture icon;
      public string menuText;
      public VisualTreeAsset page;
   }
}
