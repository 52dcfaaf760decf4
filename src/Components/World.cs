/*
 * MonoBehaviour that owns component systems and drives them from Unity's update callbacks. Adding
 * a system creates it, turns each of its phases into a sorted pass, maps its provided component
 * types to it, and then calls Attached. Each FixedUpdate, Update and LateUpdate runs, in sorted
 * order, the passes whose phase falls in that callback's range. OnDestroy detaches every system
 * and clears all state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Components
{
	public class World : MonoBehaviour
	{
		private delegate void PassFunction(ComponentSystem system, int phase);

		// Dictionary of all the young chaps that we know
		private Dictionary<Type, ComponentSystem> m_component_systems = new Dictionary<Type, ComponentSystem>();
		/// <summary>
		/// Maps each component type to the system that manages it; the first system to claim a type
		/// keeps it.
		/// </summary>
		private Dictionary<Type, ComponentSystem> m_component_mappings = new Dictionary<Type, ComponentSystem>();
		/// <summary>
		/// Kept sorted by phase, then priority, after every add, so the update loops can walk it in
		/// order.
		/// </summary>
		private List<Pass> m_passes = new List<Pass>();

		public class Pass : IComparable<Pass>
		{
			public ComponentSystem m_system;
			public ComponentSystem.Phase m_phase;

			public Pass(ComponentSystem system, ComponentSystem.Phase phase)
			{
				m_system = system;
				m_phase = phase;
			}

			public int CompareTo(Pass other)
			{
				if (other == null)
				{
					return 1;
				}

				return m_phase.CompareTo(other.m_phase);
			}
		}

		public T AddComponentSystem<T>(object data = null) where T : class, new()
		{
			return AddComponentSystem(typeof(T), data) as T;
		}

		/// <summary>
		/// Systems are keyed by the requested type, so adding one twice returns the first instance
		/// and ignores the new data.
		/// </summary>
		public ComponentSystem AddComponentSystem(Type type, object data = null)
		{
			// If the system already exists, return the current version
			ComponentSystem system = GetComponentSystem(type);
			if (system != null)
			{
				return system;
			}

			// A type that is not a ComponentSystem gives null here, and nothing is registered.
			system = Activator.CreateInstance(type) as ComponentSystem;
			if (system != null)
			{
				system.World = this;

				List<ComponentSystem.Phase> phases = new List<ComponentSystem.Phase>();
				system.GetRequiredPhases(ref phases);
				foreach (ComponentSystem.Phase phase in phases)
				{
					m_passes.Add(new Pass(system, phase));
				}

				// List.Sort is not stable, so passes with equal phase and priority have no fixed
				// relative order.
				m_passes.Sort();

				List<Type> types = new List<Type>();
				system.GetComponentTypesProvided(ref types);
				foreach (Type componentType in types)
				{
					AddComponentSystemTypeMapping(system, componentType);
				}

				m_component_systems[type] = system;

				// Attached runs last, once the system's passes and mappings are in place and the
				// system can be found through GetComponentSystem.
				system.Attached(data);

				return system;
			}

			return null;
		}

		public void AddComponentSystemTypeMapping(ComponentSystem system, Type type)
		{
			if (m_component_mappings.ContainsKey(type))
			{
				string error_message = string.Format("Component '{0}' is already managed by the '{1}' component system, ignoring!", type.FullName, m_component_mappings[type].GetType().FullName);
				Debug.LogError(error_message);
				return;
			}

			m_component_mappings[type] = system;
		}

		public T GetComponentSystem<T>() where T : class
		{
			return GetComponentSystem(typeof(T)) as T;
		}

		public ComponentSystem GetComponentSystem(Type type)
		{
			if (m_component_systems.ContainsKey(type))
			{
				return m_component_systems[type];
			}
			return null;
		}

		public ComponentSystem[] ComponentSystems
		{
			get { return m_component_systems.Values.ToArray(); }
		}

		private void ExecutePasses(ComponentSystem.Phases phase_start, ComponentSystem.Phases phase_end, PassFunction callback)
		{
			// The range is half-open: for Update, phases 2000 up to 2999 run, and 3000 is left to
			// LateUpdate. Phases below 1000 or at 4000 and above never run.
			int phase_start_index = (int)phase_start;
			int phase_end_index = (int)phase_end;

			foreach (Pass pass in m_passes)
			{
				int phase = pass.m_phase.m_phase;
				if (phase >= phase_start_index && phase < phase_end_index)
				{
					callback(pass.m_system, phase);
				}
			}
		}

		public virtual void Awake()
		{
		}

		public virtual void Start()
		{
		}

		public virtual void OnDestroy()
		{
			foreach (ComponentSystem system in m_component_systems.Values)
			{
				system.Detached();
			}

			m_component_systems.Clear();
			m_component_mappings.Clear();
			m_passes.Clear();
		}

		public virtual void FixedUpdate()
		{
			ExecutePasses(ComponentSystem.Phases.FixedUpdate, ComponentSystem.Phases.Update, (system, phase) => {
				system.FixedTimestepUpdate(phase);
			});
		}

		public virtual void Update()
		{
			ExecutePasses(ComponentSystem.Phases.Update, ComponentSystem.Phases.LateUpdate, (system, phase) => {
				system.VariableTimestepUpdate(phase);
			});
		}

		public virtual void LateUpdate()
		{
			ExecutePasses(ComponentSystem.Phases.LateUpdate, ComponentSystem.Phases.End, (system, phase) => {
				system.VariableTimestepUpdate(phase);
			});
		}
	};
}
