/*
 * Base class for systems run by a World. A system states the phases it needs and the component
 * types it manages. The World sorts those phases into passes and calls the fixed or variable
 * update with the phase value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Components
{
	public abstract class ComponentSystem
	{
		public World World { get; set; }

		public enum Phases
		{
			Unknown = 0,
			FixedUpdate = 1000,
			Update = 2000,
			LateUpdate = 3000,
			End = 4000
		};

		public enum Priority
		{
			Low = 0,
			Medium = 1000,
			High = 2000
		}

		/// <summary>
		/// Orders by phase ascending, then by priority descending, so (2000, High) runs before
		/// (2000, Low); a null sorts first.
		/// </summary>
		public class Phase : IComparable<Phase>
		{
			public int m_phase;
			public int m_priority;

			public Phase(int phase, int priority)
			{
				m_phase = phase;
				m_priority = priority;
			}

			public int CompareTo(Phase other)
			{
				if (other == null)
				{
					return 1;
				}

				if (m_phase != other.m_phase)
				{
					return m_phase < other.m_phase ? -1 : 1;
				}

				if (m_priority != other.m_priority)
				{
					return m_priority > other.m_priority ? -1 : 1;
				}

				return 0;
			}
		}

		// Components should only call the functions of other components if they have a reference to the component obtained
		// in the Attached call.
		public virtual void Attached(object data = null)
		{
		}

		public virtual void Detached()
		{
		}

		/// <summary>
		/// The World calls this once, when the system is added; each phase added becomes one pass,
		/// and its value decides which Unity callback runs it.
		/// </summary>
		public abstract void GetRequiredPhases(ref List<Phase> phases);

		public virtual void FixedTimestepUpdate(int phase)
		{
		}

		public virtual void VariableTimestepUpdate(int phase)
		{
		}

		public abstract void GetComponentTypesProvided(ref List<Type> types);

		public abstract void RegisterComponent(MonoBehaviour component);
		public abstract void UnregisterComponent(MonoBehaviour component);

		/// <summary>
		/// Scans only the assembly that declares type, adding type itself and every class derived
		/// from it.
		/// </summary>
		protected void AddTypeAndSubTypes(Type type, ref List<Type> types)
		{
			Type[] new_types = type.Assembly.GetTypes().Where(t => t == type || t.IsSubclassOf(type)).ToArray();
			foreach (Type new_type in new_types)
			{
				types.Add(new_type);
			}
		}
	}
}
