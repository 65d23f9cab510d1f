using System.Collections.Generic;
using UnityEngine;

namespace CALRERA.WindowFramework.Demo{
    
    /// <summary>
    /// Holds the demo's version, its changelog and the menu pages.
    /// Pages can be added or removed for quick components 
    /// that don't need much UI/UX code (like changelog).
    /// </summary>
   [System.Serializable]
   public class DemoPageData : ScriptableObject{

       /// <summary>
       /// Read through the ChangeLog property and ChangLogContents, and may be null until assigned
       /// in the inspector or through the setter.
       /// </summary>
       [SerializeField]
       private TextAsset changeLog;
        
       public string version;
       
       [SerializeField]
       public List<DemoPages> pages;

       public TextAsset ChangeLog{
            get => changeLog;
            set => changeLog = value;
       }

       /// <summary>
       /// Throws NullReferenceException when no changelog TextAsset is assigned.
       /// </summary>
       public string ChangLogContents=>changeLog.text;
       public void AddPage(DemoPages page){
          // Duplicates are allowed; the same page can be listed more than once.
          pages.Add(page);
       }

       public void RemovePage(DemoPages page){
           // Removes only the first matching entry and does nothing if the page is absent.
           pages.Remove(page);
       }

       public void ClearPages(){
          pages.Clear(); 
       }

       void OnValidate(){

       }
   }
}
