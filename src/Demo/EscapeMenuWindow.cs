/*
 * Fullscreen WindowFrame with no header or footer, styled through the escape-menu class. Its
 * content is a title and three buttons: resume closes the window, Settings opens the controller's
 * settings window and then closes this one, and Quit calls Application.Quit.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Demo{
    public class EscapeMenuWindow:WindowFrame{

        public EscapeMenuWindow(){

            ShowHeader=false;
            ShowFooter=false;
            AllowClose=true;
            Fullscreen=true;

            VisualElement elements=new(){
            };
            
            elements.AddToClassList("escape-menu");

            Label title=new Label();
            title.text="Escape Menu Example";
            
            Button closeButton=new Button();
            closeButton.text="Close Window / Resume";
            closeButton.clicked+=() => CloseWindow();

            Button settingsButton=new Button();
            settingsButton.text="Settings";
            settingsButton.clicked+=()=>{
               WindowFrameController.Instance.OpenSettingsWindow();
               CloseWindow();
            };

            Button quitButton=new Button();
            quitButton.text="Quit";
            quitButton.clicked+=()=>{
                Application.Quit();
            };

            elements.Add(title);
            elements.Add(closeButton);
            elements.Add(settingsButton);
            elements.Add(quitButton);

            // Assigning Content replaces the frame's content with this element, once all four
            // children are in it.
            Content=elements;
        }
    }
}
