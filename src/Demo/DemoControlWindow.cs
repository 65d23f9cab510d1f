/*
 * Builds the demo's main UI Toolkit element: a wrapping help label, three buttons that open
 * example windows, and a Parent Id text field. The buttons and the field share one container below
 * the text. The inventory button reads the field at click time and uses its value as the new
 * window's ParentObjectId and in its title. The log viewer always uses fixed ids. Every created
 * window is added to WindowFrameController.Instance.RootElement, not to this element.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Demo{

    [UxmlElement]
    public partial class DemoControlWindow:VisualElement{
        /// <summary>
        /// The constructor builds the whole content tree at once, so the element is complete as
        /// soon as it exists, including when UXML creates it through the UxmlElement attribute.
        /// </summary>
        public DemoControlWindow(){
            
            this.Add(BuildDemoWindowContent());
        }
        VisualElement BuildDemoWindowContent(){
            
            VisualElement home=new VisualElement(){name="DemoControlContent"};

            Label tc=new Label();
            tc.text=@"This is a demo window created for this example scene (DemoControlWindow).
The power of this system is the code-based generation of new windows and the scalability of child types.

The Buttons below will open example windows, all code-generated. The ones marked as memory Enabled will reopen if open when playmode/runtime is stopped. The reopening of windows is a single call to the WindowFrameController so you can do it at the proper time based on your loading sequence.

Changing the parentID of a window (at the bottom of this page) allows for unique instances of the windows. With this, you can have a single InventoryWindowFrame type and then link it to many different containers in your game, each getting unique location and placement information for their window.";
            // Normal white space lets the long text wrap to the window's width, and flexGrow 0
            // keeps the label at its text height so the button area below takes the spare space.
            tc.style.whiteSpace=WhiteSpace.Normal;
            tc.style.flexGrow=0;
            
            home.Add(tc);
            
            var buttonContainer=new VisualElement(){
                style={
                    flexDirection=FlexDirection.Row,
                    flexWrap= Wrap.Wrap,
                    justifyContent=Justify.SpaceEvenly,
                    alignContent=Align.Center,
                    paddingTop=5,paddingBottom=5,paddingLeft=5,paddingRight=5,
                    flexGrow=1
                }
            };

            buttonContainer.Add(CreateButton("Open Example Inventory Window\n(full memory enabled)",OpenInventoryWindow));
            buttonContainer.Add(CreateButton("Open Log Viewer Example Window\n(memory disabled)",CreateLogViewerWindowExample));
            buttonContainer.Add(CreateButton("Open Settings Window\n(unique window - no memory)",OpenSettingsWindow));
            
            home.Add(buttonContainer);

            // An element has only one parent, so adding buttonContainer here moves it out of home;
            // the buttons end up in this container, directly above the Parent Id field.
            var disableContainer=new VisualElement();
            disableContainer.Add(buttonContainer);

            var parentIdTextBox=new TextField("Parent Id");
            parentIdTextBox.value="DemoWindow";
            // This name is the key that OpenInventoryWindow uses to find the field again.
            parentIdTextBox.name="parentId";

            disableContainer.Add(parentIdTextBox);


            home.Add(disableContainer);
            
            
            return home;
        }

        Button CreateButton(string text, Action clickAction){
            Button button=new Button(clickAction);
            button.text = text;
            return button;
        }

        void OpenInventoryWindow(){
            // Q returns the first TextField named parentId under the controller's root, so this
            // reads this window's field only while it is attached under that root. The value is
            // read on each click, so an edit applies to the next window opened.
            var parentId = WindowFrameController.Instance.RootElement.Q<TextField>("parentId").value;
            CreateInventoryWindowExample(parentId);
        }

        void OpenSettingsWindow(){
            // SendToBack moves this element to the first place among its siblings, so it draws
            // behind them and does not cover the settings window opened next.
            this.SendToBack();
            WindowFrameController.Instance.OpenSettingsWindow();
        }

        void CreateInventoryWindowExample(string parentId = "InventoryWindow"){
     
            var inventoryWindow = new InventoryWindowExample{
                ParentObjectId = parentId,
                Title="Inventory Example: "+parentId,
                WindowMemoryEnabled=true,
                StartPosition =WindowFramePosition.Right,
                MinWidth=150,
                MinHeight=150,
                DefaultWidth = 350,
                DefaultHeight= 340,
                ShowHeader = true,
                ShowFooter = true,
                AllowResize = true,
                AllowClose = true,
                AllowMove = true,
                AllowLock= true,
                Locked= false
                
            }; 
            WindowFrameController.Instance.RootElement.Add(inventoryWindow);

        }
        
        void CreateLogViewerWindowExample(){
            var logWindow = new WindowFrame{
                Title="Log Viewer Example",
                ParentObjectId="DemoWindow",
                WindowId="DemoLogViewerWindow",
                WindowMemoryEnabled=true,
                AllowClose=true,
                AllowResize=true,
                AllowMove=true,
                AllowLock=true,
                ShowFooter=true,
                ShowHeader=true,
                DefaultWidth=400,DefaultHeight=250,
                Locked=false,
                MinWidth=400,MinHeight=250,
                StartPosition =WindowFramePosition.BottomLeft,
                Content=new LogViewerContentExample()
            };
            WindowFrameController.Instance.RootElement.Add(logWindow);
        }
      
    }
}
