// Stand-in for the Visual Studio DSL runtime's rules (Microsoft.VisualStudio.Modeling.Sdk: Rule,
// AddRule, ChangeRule, RolePlayerChangeRule, RuleOnAttribute and their event arguments). Plain
// behaviour: the store's RuleManager records which rules are enabled; it never fires them.
using System;

namespace Microsoft.VisualStudio.Modeling
{
	/// <summary>
	/// Declares the rule base classes, whose handlers do nothing until overridden; the RuleOn
	/// attribute, which names the class a rule watches; and the event arguments passed to each
	/// handler.
	/// </summary>
	public abstract class Rule
	{
	}

	public abstract class AddRule : Rule
	{
		public virtual void ElementAdded(ElementAddedEventArgs e) { }
	}

	public abstract class ChangeRule : Rule
	{
		public virtual void ElementPropertyChanged(ElementPropertyChangedEventArgs e) { }
	}

	public abstract class RolePlayerChangeRule : Rule
	{
		public virtual void RolePlayerChanged(RolePlayerChangedEventArgs e) { }
	}

	public enum TimeToFire { Inline, LocalCommit, TopLevelCommit }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RuleOnAttribute : Attribute
	{
		public RuleOnAttribute(Type typeRuleOn)
		{
			TypeRuleOn = typeRuleOn;
		}

		public Type TypeRuleOn { get; private set; }
		/// <summary>
		/// Left unset, FireTime here is Inline, the enum's zero value, whereas the DSL runtime
		/// fires a rule at TopLevelCommit by default.
		/// </summary>
		public TimeToFire FireTime { get; set; }
		public int Priority { get; set; }
		public bool InitiallyDisabled { get; set; }
	}

	public class ElementAddedEventArgs : EventArgs
	{
		public ElementAddedEventArgs(ModelElement element)
		{
			ModelElement = element;
		}

		public ModelElement ModelElement { get; private set; }
	}

	public class ElementPropertyChangedEventArgs : EventArgs
	{
		public ElementPropertyChangedEventArgs(ModelElement element, DomainPropertyInfo domainProperty, object oldValue, object newValue)
		{
			ModelElement = element;
			DomainProperty = domainProperty;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public ModelElement ModelElement { get; private set; }
		public DomainPropertyInfo DomainProperty { get; private set; }
		public object OldValue { get; private set; }
		public object NewValue { get; private set; }
	}

	public class RolePlayerChangedEventArgs : EventArgs
	{
		public RolePlayerChangedEventArgs(ElementLink link, ModelElement oldRolePlayer, ModelElement newRolePlayer)
		{
			ElementLink = link;
			OldRolePlayer = oldRolePlayer;
			NewRolePlayer = newRolePlayer;
		}

		public ElementLink ElementLink { get; private set; }
		public ModelElement OldRolePlayer { get; private set; }
		public ModelElement NewRolePlayer { get; private set; }
	}
}
