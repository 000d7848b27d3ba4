// Stand-in for the Heavy-Duty Inspector asset's attributes. The inspector presses a Button by
// calling the target's method named methodName.
using System;

namespace HeavyDutyInspector
{
    public class HideConditionalAttribute : Attribute
    {
        public HideConditionalAttribute(string conditionMemberName, int value)
        {
        }

        public HideConditionalAttribute(string conditionMemberName, bool value)
        {
        }
    }

    public class ButtonAttribute : Attribute
    {
        public readonly string buttonText;
        public readonly string methodName;

        public ButtonAttribute(string buttonText, string methodName, bool hideVariable)
        {
            this.buttonText = buttonText;
            this.methodName = methodName;
        }
    }

    public class CommentAttribute : Attribute
    {
        public CommentAttribute(string comment)
        {
        }
    }
}
