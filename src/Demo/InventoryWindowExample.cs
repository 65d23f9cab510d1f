/*
 * Defines two demo WindowFrame subclasses whose options and content are all set in their
 * constructors. InventoryWindowExample wraps slots from Extensions.SlotSimulator in a scroll view
 * and gets a new GUID in its WindowId each time it is constructed. ToolbarWindowExample is a fixed
 * hotbar strip: its size is pinned, it cannot be moved, resized or closed, and its border and
 * background are cleared. Three of its slots get click handlers that call DemoControl.Instance,
 * and every slot gets a tooltip string before WindowFrameController.ApplyTooltips runs.
 */
using UnityEngine.UIElements;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CALRERA.WindowFramework;

namespace CALRERA.WindowFramework.Demo{
    public class InventoryWindowExample:WindowFrame{
        public InventoryWindowExample(){
            // A new GUID on each instance gives every inventory window its own WindowId, so two
            // windows of this type never share one, even when their ParentObjectId is the same.
            WindowId="InventoryWindowExample"+System.Guid.NewGuid().ToString();
            WindowMemoryEnabled=true;

            var scrollView = new ScrollView{
                style ={
                    flexGrow = 1,
                    flexWrap= Wrap.Wrap,
                    flexDirection = FlexDirection.Column,
                    whiteSpace = WhiteSpace.PreWrap,
                    overflow=Overflow.Hidden
                },
                verticalScrollerVisibility = ScrollerVisibility.Auto,
                horizontalScrollerVisibility = ScrollerVisibility.Auto
            };
            // With Auto visibility, the scrollers appear only when the slots from
            // SlotSimulator(30) overflow the window's current size.
            scrollView.Add(Extensions.SlotSimulator(30));

            Content.style.justifyContent=Justify.FlexStart;
            Content.style.alignContent=Align.Center;
            Content.style.alignSelf=Align.Center;

            Content.Add(scrollView);

        }
    }


      public class ToolbarWindowExample:WindowFrame{
        public ToolbarWindowExample(){
            WindowId="ExampleToolbarWindow";
            ParentObjectId="ExampleToolbarWindow";
            WindowMemoryEnabled=true;
            AllowClose=false;
            AllowResize=false;
            AllowMove=false;
            AllowLock=true;
            ShowFooter=false;
            ShowHeader=false;
            Locked=true;
            // The 686 by 68 size is repeated in the minimum, default and max sizes, and the style
            // width and height below use the same values, so the strip stays exactly that size.
            MinWidth=686;
            MinHeight=68;
            AllowMultipleInstances=false;
            LockedToStartPosition=true;
            DefaultWidth=686;
            DefaultHeight=68;
            StartPosition = WindowFramePosition.Bottom;

            this.style.width=686;
            this.style.height=68;
            this.style.maxWidth = 686;
            this.style.maxHeight = 68;
            this.style.borderBottomColor=Color.clear;
            this.style.borderBottomWidth=0;
            this.style.borderTopColor=Color.clear;
            this.style.borderTopWidth=0;
            this.style.borderLeftColor=Color.clear;
            this.style.borderLeftWidth=0f;
            this.style.borderRightColor=Color.clear;
            this.style.borderRightWidth=0;
            this.style.backgroundColor =new StyleColor(Color.clear);
            
            
                
            Title="Toolbar Example with locking and positioning";
            Content.style.flexDirection=FlexDirection.Row;
            Content.style.justifyContent=Justify.FlexStart;
            Content.style.alignContent=Align.Center;
            Content.style.backgroundColor =new StyleColor(Color.clear);
            
            Content=Extensions.SlotSimulator(12);

            // Query collects every descendant named Slot in tree order. The indexing below needs
            // at least twelve of them, or it throws an ArgumentOutOfRangeException.
            List<VisualElement> slots=Content.Query("Slot").ToList();
            // Each click first sends the toolbar behind its siblings, so the window the handler
            // opens draws above it.
            slots[0].AddManipulator(new Clickable(()=>{
                this.SendToBack();
                DemoControl.Instance.OnDemoClicked();
            }));
            slots[0].tooltip="T:Open the Demo Window";
            slots[0].style.backgroundImage=Resources.Load<Texture2D>("WindowFramework/Themes/DemoTheme/Images/demo");
            slots[1].tooltip="T:This is just an example";
            slots[2].tooltip="T:None of the blank buttons actually do anything";
            slots[3].tooltip="T:But this is a WindowFrame custom window";
            slots[4].tooltip="T:With the Background and boarders set to clear in code";
            slots[5].tooltip="T:It could also be done with stylesheet settings";
            slots[6].tooltip="T:The header and footer are turned off and the window is locked";
            slots[7].tooltip="T:To simulate a typical hotbar";
            slots[8].tooltip="T:With a little work this whole thing could use drag and drop (future version)";
            slots[9].tooltip="T:And embedded configes (UserDataElementObjects coming in a future version)";
            slots[10].AddManipulator(new Clickable(()=>{
                this.SendToBack();
                DemoControl.Instance.OnSettingsClicked();
            }));
            slots[10].tooltip="T:Open the Settings Window";
            slots[10].style.backgroundImage=Resources.Load<Texture2D>("WindowFramework/Themes/DemoTheme/Images/settings");

            slots[11].AddManipulator(new Clickable(()=>{
                this.SendToBack();
                DemoControl.Instance.OnHelpClicked();
            }));
            slots[11].tooltip="T:Open the Demo Window";
            slots[11].style.backgroundImage=Resources.Load<Texture2D>("WindowFramework/Themes/DemoTheme/Images/info");
            
            // Called last, after every slot's tooltip string has been set.
            WindowFrameController.ApplyTooltips(Content);
        }

        ~ToolbarWindowExample(){
        }
    }
}
