/*
 * String identifiers naming view kinds, most with an IB prefix. The fields are public static and
 * not readonly, so any code can reassign them at runtime.
 */
using UnityEngine;
using UnityFacade;

namespace UnityFacade
{
    public class ViewTypes
    {
        public static string Root = "Root";
        public static string Window = "IBUIWindow";
        public static string View = "IBUIView";
        public static string ImageView = "IBUIImageView";
        public static string TableView = "IBUITableView";
        public static string TableViewCell = "IBUITableViewCell";
        public static string Button = "IBUIButton";
        public static string Label = "IBUILabel";
        public static string TextField = "IBUITextField";
        public static string Shape = "Shape";
    }

}
