// Stand-in for the Unity engine's UI Toolkit, not the engine: inline styles and their values, written
// from how the project's code sets and reads them.
using System;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column, Row }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceEvenly }
    public enum Align { Center, FlexEnd }
    public enum Wrap { Wrap }
    public enum Overflow { Hidden }
    public enum WhiteSpace { Normal, PreWrap }
    public enum TextOverflow { Ellipsis }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public struct Length
    {
        internal bool percent;
        public float value;
        public Length(float value) : this() => this.value = value;
        public static Length Percent(float value) => new(value) { percent = true };
    }

    public struct StyleLength
    {
        internal bool set;
        public Length value;
        public StyleLength(float value) : this(new Length(value)) { }
        public StyleLength(Length value) : this() => (this.value, set) = (value, true);
        public static implicit operator StyleLength(float value) => new(value);
        public static implicit operator StyleLength(Length value) => new(value);

        /// <summary>Pixels, or a percentage of the given size; null when unset.</summary>
        internal float? Resolve(float of) => !set ? null : value.percent ? of * value.value / 100 : value.value;
    }

    public struct StyleFloat
    {
        internal bool set;
        public float value;
        public StyleFloat(float value) : this() => (this.value, set) = (value, true);
        public static implicit operator StyleFloat(float value) => new(value);
    }

    public struct StyleColor
    {
        public Color value;
        public StyleColor(Color value) => this.value = value;
        public static implicit operator StyleColor(Color value) => new(value);
    }

    public struct StyleEnum<T> where T : struct, Enum
    {
        public T value;
        public StyleEnum(T value) => this.value = value;
        public static implicit operator StyleEnum<T>(T value) => new(value);
    }

    public struct StyleBackground
    {
        internal Object image;
        public StyleBackground(Sprite sprite) => image = sprite;
        public static implicit operator StyleBackground(Texture2D texture) => new() { image = texture };
    }

    public struct CustomStyleProperty<T>
    {
        /// <summary>
        /// The name is dropped, so the property cannot be looked up. In Unity, the name is the
        /// custom USS property that is read from the resolved custom style.
        /// </summary>
        public CustomStyleProperty(string name) { }
    }

    public interface IStyle
    {
        StyleEnum<Align> alignContent { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleColor color { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength height { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleLength left { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength minWidth { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<TextOverflow> textOverflow { get; set; }
        StyleLength top { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleLength width { get; set; }
    }

    internal class InlineStyle : IStyle
    {
        public StyleEnum<Align> alignContent { get; set; }
        public StyleEnum<Align> alignItems { get; set; }
        public StyleEnum<Align> alignSelf { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleColor borderBottomColor { get; set; }
        public StyleLength borderBottomLeftRadius { get; set; }
        public StyleLength borderBottomRightRadius { get; set; }
        public StyleFloat borderBottomWidth { get; set; }
        public StyleColor borderLeftColor { get; set; }
        public StyleFloat borderLeftWidth { get; set; }
        public StyleColor borderRightColor { get; set; }
        public StyleFloat borderRightWidth { get; set; }
        public StyleColor borderTopColor { get; set; }
        public StyleLength borderTopLeftRadius { get; set; }
        public StyleLength borderTopRightRadius { get; set; }
        public StyleFloat borderTopWidth { get; set; }
        public StyleColor color { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleEnum<Wrap> flexWrap { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleLength height { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleLength left { get; set; }
        public StyleLength marginBottom { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength maxHeight { get; set; }
        public StyleLength maxWidth { get; set; }
        public StyleLength minHeight { get; set; }
        public StyleLength minWidth { get; set; }
        public StyleFloat opacity { get; set; }
        public StyleEnum<Overflow> overflow { get; set; }
        public StyleLength paddingBottom { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleEnum<TextOverflow> textOverflow { get; set; }
        public StyleLength top { get; set; }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        public StyleEnum<TextAnchor> unityTextAlign { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        public StyleLength width { get; set; }
    }

    /// <summary>Position and size from the layout; opacity and visibility from the style.</summary>
    public class ResolvedStyle
    {
        private readonly VisualElement element;
        internal ResolvedStyle(VisualElement element) => this.element = element;

        public float left => element.layout.x;
        public float top => element.layout.y;
        public float width => element.layout.width;
        public float height => element.layout.height;
        public float opacity => element.style.opacity.set ? element.style.opacity.value : 1;
        public Visibility visibility => element.style.visibility.value;
        public StyleFloat minWidth => Pixels(element.style.minWidth);
        public StyleFloat maxWidth => Pixels(element.style.maxWidth);
        public StyleFloat minHeight => Pixels(element.style.minHeight);
        public StyleFloat maxHeight => Pixels(element.style.maxHeight);

        /// <summary>
        /// A percentage comes back as its bare number, so a maxWidth of 50% reads as 50. Unity's
        /// resolved style gives values in pixels after layout.
        /// </summary>
        private static StyleFloat Pixels(StyleLength length) => length.set ? length.value.value : 0;
    }
}
