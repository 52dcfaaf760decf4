/*
 * Runs the bubble board once per fixed step. Outside callers report collisions and pop requests,
 * and the system turns them into shot handling, pop countdowns and connectivity groups. The first
 * step only builds each bubble's neighbor list from physics overlaps. After that, each unpaused
 * step sorts the pending collisions by kind, queues wall and shot messages, then analyzes the
 * board. The analysis groups the bubbles before and after this step's pops, and diffs the two
 * groupings into merges and splits. All side effects are collected as prioritized tasks, run
 * together, and then every pooled group, change and task is reset in Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Components;
using Pooling;
using Messages;

namespace DragonPop
{
	public partial class BubbleSystem : ComponentSystem, IManuallyInitialized
	{
		#region Types
		public class BubbleCollision : ICollision
		{
			public Bubble bubble;
			public Bubble other;

			public BubbleCollision(Bubble bubble, Bubble other)
			{
				this.bubble = bubble;
				this.other = other;
			}
		}

		public class WallCollision : ICollision
		{
			public Bubble bubble;
			public Wall wall;

			public WallCollision(Bubble bubble, Wall wall)
			{
				this.bubble = bubble;
				this.wall = wall;
			}
		}

		public class FloorCollision : ICollision
		{
			public Bubble bubble;
			public Floor floor;

			public FloorCollision(Bubble bubble, Floor floor)
			{
				this.bubble = bubble;
				this.floor = floor;
			}
		}

		/// <summary>
		/// Per-bubble scratch state. The shot and pop fields carry over between steps. The group
		/// fields are rebuilt every step and cleared by Reset.
		/// </summary>
		public class BubbleMetadata
		{
			public readonly Bubble bubble;

			public bool shot;
			public float shotDelay;

			/// <summary>
			/// Position of the bubble's metadata inside the shared list of the Groups object
			/// currently computing. ReorderWhileTraversable keeps it in step with every swap.
			/// </summary>
			public int groupIndex;
			public Group oldGroup;
			public Group oldColorGroup;
			public Group newGroup;
			public Group newColorGroup;

			/// <summary>
			/// Once set, a countdown runs each step until popDelay reaches zero. Reset does not
			/// clear it, so the countdown continues across steps.
			/// </summary>
			public bool queuedToPop;
			public float popDelay;

			public BubbleMetadata(Bubble bubble)
			{
				this.bubble = bubble;
			}

			/// <summary>
			/// Clears only the grouping fields. Shot and pop state are left alone on purpose.
			/// </summary>
			public void Reset()
			{
				groupIndex = 0;
				oldGroup = null;
				oldColorGroup = null;
				newGroup = null;
				newColorGroup = null;
			}
		}

		/// <summary>
		/// Flags used by Changes.ComputeChanges so that a target group is listed in at most one
		/// change per computation.
		/// </summary>
		public class GroupMetadata
		{
			public bool merge;
			public bool split;

			public void Reset()
			{
				merge = false;
				split = false;
			}
		}

		/// <summary>
		/// A view over a contiguous slice of the shared metadata list owned by Groups. It is only
		/// valid until that Groups object is reset.
		/// </summary>
		public class Group
		{
			public GroupMetadata Metadata
			{
				get { return metadata; }
			}

			public int Count
			{
				get { return count; }
			}

			public IEnumerable<Bubble> Bubbles
			{
				get
				{
					for (int i = start, size = start + count; i < size; i++)
					{
						yield return metadatas[i].bubble;
					}
				}
			}

			/// <summary>
			/// Cached after the first read and not recomputed until Reset. A read before the
			/// bubbles' pinned state settles would stick for the whole step.
			/// </summary>
			public bool Pinned
			{
				get
				{
					if (!pinnedComputed)
					{
						foreach (Bubble bubble in Bubbles)
						{
							if (bubble.IsPinned)
							{
								pinned = true;
								break;
							}
						}
						pinnedComputed = true;
					}
					return pinned;
				}
			}

			public bool Popping
			{
				get
				{
					if (!poppingComputed)
					{
						foreach (Bubble bubble in Bubbles)
						{
							if (bubble.Metadata.queuedToPop)
							{
								popping = true;
								break;
							}
						}
						poppingComputed = true;
					}
					return popping;
				}
				// Setting true marks the value as computed. Setting false leaves the flag alone,
				// so if it was not yet computed, a later read can still scan the bubbles and find
				// true.
				set
				{
					if (value)
					{
						poppingComputed = true;
					}
					popping = value;
				}
			}

			private readonly GroupMetadata metadata = new GroupMetadata();

			private List<BubbleMetadata> metadatas;
			private int start;
			private int count;

			private bool pinnedComputed;
			private bool pinned;

			private bool poppingComputed;
			private bool popping;

			public void Reset()
			{
				metadata.Reset();
				metadatas = null;
				start = 0;
				count = 0;
				pinnedComputed = false;
				pinned = false;
				poppingComputed = false;
				popping = false;
			}

			public void Setup(List<BubbleMetadata> metadatas, int start, int count)
			{
				this.metadatas = metadatas;
				this.start = start;
				this.count = count;
			}
		}

		/// <summary>
		/// Partitions the tracked bubbles into connected groups and, inside each, into same-color
		/// groups. It does this by reordering one shared list so that every group is a contiguous
		/// slice.
		/// </summary>
		public class Groups
		{
			public List<Group> Regular
			{
				get { return regular; }
			}

			public List<Group> Colors
			{
				get { return colors; }
			}

			private ObjectPool<Group> groupPool;

			private List<Group> regular = new List<Group>();
			private List<Group> colors = new List<Group>();

			private List<BubbleMetadata> metadatas = new List<BubbleMetadata>();

			public Groups(ObjectPool<Group> groupPool)
			{
				this.groupPool = groupPool;
			}

			public void Reset()
			{
				foreach (Group group in regular)
				{
					groupPool.Reclaim(group);
				}
				foreach (Group group in colors)
				{
					groupPool.Reclaim(group);
				}
				regular.Clear();
				colors.Clear();
				metadatas.Clear();
			}

			/// <summary>
			/// Requires Reset since the last call, because metadatas is appended to. Indices start
			/// in the hash set's enumeration order, so the order of groups is not fixed.
			/// </summary>
			public void Compute(HashSet<Bubble> bubbles, Action<BubbleMetadata, Group> setGroup, Action<BubbleMetadata, Group> setColorGroup)
			{
				{
					int groupIndex = 0;
					foreach (Bubble bubble in bubbles)
					{
						BubbleMetadata metadata = bubble.Metadata;
						metadata.groupIndex = groupIndex++;
						
						metadatas.Add(metadata);
					}
				}
				// Regular groups follow every neighbor link. Color groups follow only links
				// between bubbles of the same color.
				Func<Bubble, Bubble, bool> traversable = (Bubble a, Bubble b) => true;
				Func<Bubble, Bubble, bool> traversableForColor = (Bubble a, Bubble b) => BubbleSystem.AreConnectable(a, b);
				int count = 0;
				int groupStart = 0;
				int size = metadatas.Count;
				// Each pass starts a new group at the first bubble not yet claimed. The earlier
				// passes leave that bubble at index groupStart.
				while (groupStart < size)
				{
					Group group = groupPool.Allocate();
					count = ReorderWhileTraversable(groupStart, traversable, group, setGroup);
					group.Setup(metadatas, groupStart, count);
					regular.Add(group);

					// Color traversal only reaches bubbles already inside this regular group, so
					// the reordering stays within its slice. The regular group's slice keeps the
					// same members even though their order changes.
					int colorCount = 0;
					for (int i = groupStart, end = groupStart + count; i < end; )
					{
						Group colorGroup = groupPool.Allocate();
						colorCount = ReorderWhileTraversable(i, traversableForColor, colorGroup, setColorGroup);
						colorGroup.Setup(metadatas, i, colorCount);
						colors.Add(colorGroup);

						i += colorCount;
					}

					groupStart += count;
				}
			}

			/// <summary>
			/// An in-place breadth-first search. The slice from start to start+count holds the
			/// visited bubbles, and each newly found neighbor is swapped into the next free slot.
			/// Example: with list [A,B,C,D] and A linked to C, visiting A swaps C with B to give
			/// [A,C,B,D]. C's index becomes 1, B's becomes 2, and count becomes 2.
			/// </summary>
			private int ReorderWhileTraversable(int start, Func<Bubble, Bubble, bool> traversable, Group group, Action<BubbleMetadata, Group> setGroup)
			{
				int count = 1;
				for (int index = start; index < start + count; index++)
				{
					BubbleMetadata metadata = metadatas[index];
					Bubble bubble = metadata.bubble;
					setGroup(metadata, group);
					foreach (Bubble other in bubble.Neighbors)
					{
						BubbleMetadata otherMetadata = other.Metadata;
						int pivotIndex = start + count;
						// An index at or past the pivot means the neighbor is not yet claimed by
						// this or an earlier group.
						if (otherMetadata.groupIndex >= pivotIndex && traversable(bubble, other))
						{
							BubbleMetadata pivotMetadata = metadatas[pivotIndex];

							metadatas[otherMetadata.groupIndex] = pivotMetadata;
							metadatas[pivotIndex] = otherMetadata;

							pivotMetadata.groupIndex = otherMetadata.groupIndex;
							otherMetadata.groupIndex = pivotIndex;

							count++;
						}
					}
				}
				return count;
			}
		}
			
		/// <summary>
		/// One entry of a merge or split: the source group followed by each target group. For
		/// example, old group G whose bubbles now sit in new groups N1 and N2 gives [G, N1, N2].
		/// Then One is G, Many is N1 and N2, and Count is 2.
		/// </summary>
		public class Change
		{
			public int Count
			{
				get { return count - 1; }
			}

			public Group One
			{
				get { return groups[start]; }
			}

			public IEnumerable<Group> Many
			{
				get
				{
					for (int i = start + 1, size = start + count; i < size; i++)
					{
						yield return groups[i];
					}
				}
			}

			private List<Group> groups;
			private int start;
			private int count;

			public void Reset()
			{
				groups = null;
				start = 0;
				count = 0;
			}

			public void Setup(List<Group> groups, int start, int count)
			{
				this.groups = groups;
				this.start = start;
				this.count = count;
			}
		}

		/// <summary>
		/// Holds the split and merge entries for one pair of groupings. Every Change slices the
		/// same groups list, so the changes are only valid until Reset.
		/// </summary>
		public class Changes
		{
			public List<Change> Merges
			{
				get { return merges; }
			}

			public List<Change> Splits
			{
				get { return splits; }
			}
			
			private ObjectPool<Change> changePool;

			private List<Change> merges = new List<Change>();
			private List<Change> splits = new List<Change>();

			private List<Group> groups = new List<Group>();

			public Changes(ObjectPool<Change> changePool)
			{
				this.changePool = changePool;
			}

			public void Reset()
			{
				foreach (Change change in merges)
				{
					changePool.Reclaim(change);
				}
				foreach (Change change in splits)
				{
					changePool.Reclaim(change);
				}
				merges.Clear();
				splits.Clear();
				groups.Clear();
			}

			/// <summary>
			/// Splits are old groups whose bubbles now lie in more than one new group. Merges are
			/// new groups whose bubbles came from more than one old group.
			/// </summary>
			public void Compute(Func<IEnumerable<Group>> getOldGroups, Func<IEnumerable<Group>> getNewGroups, Func<BubbleMetadata, Group> getOldGroup, Func<BubbleMetadata, Group> getNewGroup)
			{
				ComputeChanges(getOldGroups, getNewGroup, (Group group) => group.Metadata.split, (Group group) => group.Metadata.split = true, splits);
				ComputeChanges(getNewGroups, getOldGroup, (Group group) => group.Metadata.merge, (Group group) => group.Metadata.merge = true, merges);
			}

			/// <summary>
			/// A source group counts as changed as soon as two of its bubbles map to different
			/// target groups. Groups whose bubbles all share one target produce no entry.
			/// </summary>
			private void ComputeChanges(Func<IEnumerable<Group>> getSourceGroups, Func<BubbleMetadata, Group> getTargetGroup, Func<Group, bool> getAdded, Action<Group> setAdded, List<Change> changes)
			{
				foreach (Group group in getSourceGroups())
				{
					bool changed = false;
					Group pivotGroup = null;
					foreach (Bubble bubble in group.Bubbles)
					{
						Group targetGroup = getTargetGroup(bubble.Metadata);
						if (pivotGroup == null)
						{
							pivotGroup = targetGroup;
						}
						else if (pivotGroup != targetGroup)
						{
							changed = true;
							break;
						}
					}
					if (changed)
					{
						int start = groups.Count;
						int count = 1;
						groups.Add(group);
						foreach (Bubble bubble in group.Bubbles)
						{
							Group targetGroup = getTargetGroup(bubble.Metadata);
							// The flag lives on the target group and is never cleared during the
							// call. A target already listed under an earlier source is left out of
							// later entries.
							if (!getAdded(targetGroup))
							{
								groups.Add(targetGroup);
								setAdded(targetGroup);
								count++;
							}
						}

						Change change = changePool.Allocate();
						change.Setup(groups, start, count);
						changes.Add(change);
					}
				}
			}
		}

		/// <summary>
		/// The declaration order is the dispatch order, because SortTasks compares these values.
		/// List.Sort is not stable, so tasks with the same priority may run in any order.
		/// </summary>
		private enum TaskPriority
		{
			BubbleHitWall,
			Shot,
			EndShot,
			PhysicsResults,
			Pops,
		}

		private class Task
		{
			public TaskPriority priority;
			public Action action;

			public void Setup(TaskPriority priority, Action action)
			{
				this.priority = priority;
				this.action = action;
			}
		}
		#endregion

		[Larva.Inject]
		public MessageBus MessageBus
		{
			get;
			set;
		}

		[Larva.Inject]
		public PauseController PauseController
		{
			get;
			set;
		}

		/// <summary>
		/// The factor by which a collider's radius is enlarged when finding neighbors at startup,
		/// so that touching bubbles overlap.
		/// </summary>
		public static float ColliderFudgeFactor
		{
			get { return colliderFudgeFactor; }
		}
		private static readonly float colliderFudgeFactor = 1.1f;

		public static int MatchInPops
		{
			get { return matchInPops; }
		}
		/// <summary>
		/// The minimum combined size of two same-color groups needed for a collision to start a
		/// pop, unless one of them is already popping.
		/// </summary>
		private static readonly int matchInPops = 3;

		public static float InitialPopDelay
		{
			get { return initialPopDelay; }
		}
		/// <summary>
		/// Delay in seconds before the bubble that triggered a match pops. Each same-color neighbor
		/// then pops PopDelay after the bubble before it.
		/// </summary>
		private static readonly float initialPopDelay = 0.15f;

		public static float PopDelay
		{
			get { return popDelay; }
		}
		private static readonly float popDelay = 0.18f;

		public static float ShotDelay
		{
			get { return shotDelay; }
		}
		/// <summary>
		/// Seconds a shot bubble keeps its forced speed before its shot is ended.
		/// </summary>
		private static readonly float shotDelay = 2.0f;

		public bool PhysicsInitialized
		{
			get { return physicsInitialized; }
		}

		private HashSet<ICollision> pendingCollisions = new HashSet<ICollision>();
		private List<BubbleCollision> bubbleCollisions = new List<BubbleCollision>();
		private List<WallCollision> wallCollisions = new List<WallCollision>();
		private List<FloorCollision> floorCollisions = new List<FloorCollision>();
		private HashSet<Bubble> bubbles = new HashSet<Bubble>();
		private HashSet<Bubble> pendingPops = new HashSet<Bubble>();
		private List<Bubble> pops = new List<Bubble>();
		private int initialGroupPoolSize = 64;
		private int initialChangePoolSize = 32;
		private int initialTaskPoolSize = 16;
		private bool physicsInitialized;
		private ObjectPool<Group> groupPool;
		private Groups oldGroups;
		private Groups newGroups;
		private ObjectPool<Change> changePool;
		private Changes changes;
		private Changes colorChanges;
		private ObjectPool<Task> taskPool;
		private List<Task> tasks;
		/// <summary>
		/// The pause state seen at the end of the last step. Comparing it with arePaused finds the
		/// step where pausing starts or stops.
		/// </summary>
		private bool wasPaused;
		private bool arePaused;

		public override void Attached(System.Object data = null)
		{
		}

		public override void Detached()
		{
		}

		/// <summary>
		/// Must run before the first fixed step, because every pool and pooled container is created
		/// here. Dependencies are injected first so that MessageBus is set before registration.
		/// </summary>
		public void Setup()
		{
			if (World != null)
			{
				Larva.Injector.Inject(this, World.transform);
			}

			if (MessageBus != null)
			{
				MessageBus.Add(this);
			}

			groupPool = new ObjectPool<Group>(initialGroupPoolSize, (Group group) => group.Reset());
			oldGroups = new Groups(groupPool);
			newGroups = new Groups(groupPool);

			changePool = new ObjectPool<Change>(initialChangePoolSize, (Change change) => change.Reset());
			changes = new Changes(changePool);
			colorChanges = new Changes(changePool);

			taskPool = new ObjectPool<Task>(initialTaskPoolSize, (Task task) => {});
			tasks = new List<Task>(initialTaskPoolSize);
		}

		public void Begin()
		{
		}

		~BubbleSystem()
		{
			if (MessageBus != null)
			{
				MessageBus.Remove(this);
			}
		}

		public override void GetRequiredPhases(ref List<Phase> phases)
		{
			phases.Add(new Phase((int)Phases.FixedUpdate, (int)Priority.Low));
		}

		public override void GetComponentTypesProvided(ref List<Type> types)
		{
			AddTypeAndSubTypes(typeof(Bubble), ref types);
		}

		public override void RegisterComponent(MonoBehaviour component)
		{
			Bubble bubble = component as Bubble;
			if (bubble != null)
			{
				TrackBubble(bubble);
			}
		}

		public override void UnregisterComponent(MonoBehaviour component)
		{
			Bubble bubble = component as Bubble;
			if (bubble != null)
			{
				UntrackBubble(bubble);
			}
		}

		public void TrackBubble(Bubble bubble)
		{
			bubble.Metadata.Reset();
			bubbles.Add(bubble);
		}

		public void UntrackBubble(Bubble bubble)
		{
			bubbles.Remove(bubble);
		}

		public void AddPendingCollision(ICollision collision)
		{
			pendingCollisions.Add(collision);
		}

		/// <summary>
		/// Requests for untracked bubbles are dropped. Accepted ones are queued with zero delay in
		/// the next analysis.
		/// </summary>
		public void AddPendingPop(Bubble bubble)
		{
			if (bubbles.Contains(bubble))
			{
				pendingPops.Add(bubble);
			}
		}

		public void GetBubbles(out List<Bubble> result)
		{
			result = new List<Bubble>();
			foreach (Bubble bubble in bubbles)
			{
				result.Add(bubble);
			}
		}

		public int GetBubbleCount()
		{
			return bubbles.Count;
		}

		public delegate void QueryDelegate(Bubble bubble);
		public void Query(QueryDelegate callback)
		{
			foreach (Bubble bubble in bubbles)
			{
				callback(bubble);
			}
		}

		public Dictionary<BubbleColor, int> GetColorCounts()
		{
			Dictionary<BubbleColor, int> counts = new Dictionary<BubbleColor, int>();
			QueryDelegate queryDelegate = (Bubble bubble) => counts[bubble.Color] = counts[bubble.Color] + 1;
			// Every color starts at zero so that the increment in queryDelegate always finds its
			// key.
			foreach (BubbleColor color in Enum.GetValues(typeof(BubbleColor)))
			{
				counts.Add(color, 0);
			}
			Query(queryDelegate);
			return counts;
		}

		public int GetColorCount(BubbleColor color)
		{
			int count = 0;
			QueryDelegate queryDelegate = (Bubble bubble) => { if (bubble.Color == color) count++; };
			Query(queryDelegate);
			return count;
		}

		private void SendMessage(Message message)
		{
			if (MessageBus != null)
			{
				MessageBus.SendMessage(message);
			}
		}

		/// <summary>
		/// A bubble that is already queued only takes a shorter delay, so the earliest request
		/// wins. Example: queued at 0.18, then requested at 0, it pops next countdown.
		/// </summary>
		private void QueuePop(Bubble bubble, float popDelay)
		{
			BubbleMetadata metadata = bubble.Metadata;
			if (metadata.queuedToPop)
			{
				if (popDelay < metadata.popDelay)
				{
					metadata.popDelay = popDelay;
				}
			}
			else
			{
				metadata.queuedToPop = true;
				metadata.popDelay = popDelay;
			}
		}

		private static bool AreConnectable(Bubble a, Bubble b)
		{
			return a.Color == b.Color;
		}

		private void AddTask(TaskPriority priority, Action action)
		{
			Task task = taskPool.Allocate();
			task.Setup(priority, action);
			tasks.Add(task);
		}

		private int SortTasks(Task a, Task b)
		{
			return a.priority.CompareTo(b.priority);
		}

		private void BubbleHitWallTask(Bubble bubble, Wall wall)
		{
			Action action = () => SendMessage(new BubbleHitWallMessage(bubble, wall));
			AddTask(TaskPriority.BubbleHitWall, action);
		}

		private void ShotTask(Bubble bubble)
		{
			Action action = () => SendMessage(new BubbleShotMessage(bubble));
			AddTask(TaskPriority.Shot, action);
		}

		private void EndShotTask(Bubble bubble)
		{
			Action action = () => bubble.EndShot();
			AddTask(TaskPriority.EndShot, action);
		}

		private void PhysicsResultsTask(PhysicsResultsMessage message)
		{
			Action action = () => SendMessage(message);
			AddTask(TaskPriority.PhysicsResults, action);
		}

		/// <summary>
		/// Receives the shared pops field, which Cleanup clears right after dispatch. The message
		/// is sent while the list still holds this step's pops.
		/// </summary>
		private void PopsTask(List<Bubble> pops)
		{
			Action action = delegate {
				foreach (Bubble pop in pops)
				{
					UntrackBubble(pop);
					pop.PopBubble();
				}
				SendMessage(new BubblesPoppedMessage(pops));
			};
			AddTask(TaskPriority.Pops, action);
		}

		public override void FixedTimestepUpdate(int phase)
		{
			switch (phase)
			{
				case (int)Phases.FixedUpdate:
					FixedBubblePhase();
					break;
			}
		}

		private void FixedBubblePhase()
		{
			// The first step only builds neighbors. Collisions reported meanwhile stay pending
			// until the next step.
			if (!physicsInitialized)
			{
				InitializePhysics();
				return;
			}

			arePaused = PauseController != null && PauseController.Paused;
			// When the pause state flips, the whole step is skipped and only the rigidbodies are
			// toggled; while paused, nothing runs. Pending collisions are then left in the set until
			// the next normal step.
			if (!wasPaused && !arePaused)
			{
				PrepareCollisions();
				HandleWalls();
				UpdateShots();
				AnalyzeBubbles();
				DispatchTasks();
				Cleanup();
			}
			else if (wasPaused != arePaused)
			{
				HandlePausing();
			}
		}

		/// <summary>
		/// Runs once. A bubble on another layer or without a circle collider gets no neighbors from
		/// this pass.
		/// </summary>
		private void InitializePhysics()
		{
			// Run a "broad+narrow phase" over the initial bubble position in order 
			// to find the connected group
			int bubbleLayer = Layers.GetLayer(Layer.Bubble);
			int bubbleLayerMask = Layers.GetLayerMask(Layer.Bubble);
			foreach (Bubble bubble in bubbles)
			{
				CircleCollider2D collider = bubble.collider2D as CircleCollider2D;

				if (bubble.gameObject.layer != bubbleLayer || collider == null)
				{
					continue;
				}

				float arealRadius = collider.radius * colliderFudgeFactor;
				Collider2D[] colliders = Physics2D.OverlapCircleAll(bubble.transform.position, arealRadius, bubbleLayerMask);
				foreach (Collider2D other in colliders)
				{
					bubble.AddNeighbor(other.GetComponent<Bubble>());
				}
			}
			physicsInitialized = true;
			if (MessageBus != null)
			{
				MessageBus.SendMessage(new PhysicsInitializedMessage());
			}
		}

		/// <summary>
		/// Copies into per-kind lists without clearing the set. Cleanup clears it after a normal
		/// step.
		/// </summary>
		private void PrepareCollisions()
		{
			foreach (ICollision collision in pendingCollisions)
			{
				if (collision is BubbleCollision)
				{
					bubbleCollisions.Add(collision as BubbleCollision);
				}
				else if (collision is WallCollision)
				{
					wallCollisions.Add(collision as WallCollision);
				}
				else if (collision is FloorCollision)
				{
					floorCollisions.Add(collision as FloorCollision);
				}
			}
		}

		private void HandleWalls()
		{
			foreach (WallCollision collision in wallCollisions)
			{
				if (collision.bubble != null && collision.wall != null)
				{
					BubbleHitWallTask(collision.bubble, collision.wall);
				}
			}
		}

		/// <summary>
		/// Starts new shots, keeps active shots at constant speed, and ends a shot on timeout or on
		/// any bubble contact. Using a set means EndShot is queued only once per bubble.
		/// </summary>
		private void UpdateShots()
		{
			HashSet<Bubble> endingShots = new HashSet<Bubble>();
			foreach (Bubble bubble in bubbles)
			{
				BubbleMetadata metadata = bubble.Metadata;
				Rigidbody2D rigidbody = bubble.rigidbody2D;
				if (bubble.IsShot)
				{
					if (!metadata.shot)
					{
						rigidbody.velocity = bubble.ShotVelocity;
						metadata.shotDelay = shotDelay;
						metadata.shot = true;
						ShotTask(bubble);
					}
					else
					{
						// Keeps the current direction, for example after a wall bounce, but
						// restores the launch speed.
						rigidbody.velocity = rigidbody.velocity.normalized * bubble.ShotVelocity.magnitude;
						metadata.shotDelay -= Time.deltaTime;
						if (metadata.shotDelay <= 0)
						{
							endingShots.Add(bubble);
						}
					}
				}
			}
			// Neighbor links for these contacts are added later, in AnalyzeBubbles.
			foreach (BubbleCollision collision in bubbleCollisions)
			{
				Bubble bubble = collision.bubble;
				Bubble other = collision.other;
				if (bubble != null && bubble.IsShot)
				{
					endingShots.Add(bubble);
				}
				if (other != null && other.IsShot)
				{
					endingShots.Add(other);
				}
			}
			foreach (Bubble bubble in endingShots)
			{
				EndShotTask(bubble);
			}
		}

		private void AnalyzeBubbles()
		{
			// Compute a reordered bubble list that segregates the bubbles by connectivity.
			oldGroups.Compute(bubbles, (BubbleMetadata metadata, Group group) => metadata.oldGroup = group, (BubbleMetadata metadata, Group group) => metadata.oldColorGroup = group);

			// Update the *bubble* neighbors from recorded physics collisions
			foreach (BubbleCollision collision in bubbleCollisions)
			{
				Bubble bubble = collision.bubble;
				Bubble other = collision.other;
				if (bubble != null && other != null)
				{
					bubble.AddNeighbor(other);
				}
			}

			// Mark pending pops
			foreach (Bubble bubble in pendingPops)
			{
				if (bubble != null)
				{
					QueuePop(bubble, 0);
				}
			}
			pendingPops.Clear();

			// Queue up pops from floor collisions
			foreach (FloorCollision collision in floorCollisions)
			{
				if (collision.bubble != null && collision.floor != null)
				{
					QueuePop(collision.bubble, 0);
				}
			}

			// Add special behavior for popping on bubble collisions
			foreach (BubbleCollision collision in bubbleCollisions)
			{
				Bubble bubble = collision.bubble;
				Bubble other = collision.other;
				if (bubble == null || other == null)
				{
					continue;
				}
				// These are the color groups from before the contact, so a shot bubble and the
				// group it just touched are normally still separate.
				Group bubbleGroup = bubble.Metadata.oldColorGroup;
				Group otherGroup = other.Metadata.oldColorGroup;

				// Example: a red shot bubble (group of 1) hits a red group of 2. The total 1+2=3
				// is not below 3, so a pop is queued. With a group of 1 instead, the total is 2
				// and no pop is queued unless one side is already popping.
				if (!AreConnectable(bubble, other) || bubbleGroup == otherGroup || (!bubbleGroup.Popping && !otherGroup.Popping && (bubbleGroup.Count + otherGroup.Count) < matchInPops))
				{
					continue;
				}

				// The shot bubble pops first. The chain below then reaches the group through the
				// neighbor link added earlier in this step.
				if (bubble.IsShot && !other.IsShot)
				{
					QueuePop(bubble, initialPopDelay);
				}
				else if (!bubble.IsShot && other.IsShot)
				{
					QueuePop(other, initialPopDelay);
				}
				else
				{
					// When both or neither are shots, the lower instance ID is chosen, so the
					// choice does not depend on the order of collisions.
					QueuePop(bubble.GetInstanceID() < other.GetInstanceID() ? bubble : other, initialPopDelay);
				}
			}

			// Pop bubbles by counting down from the pop request (we don't pop bubbles immediately)
			foreach (Bubble bubble in bubbles)
			{
				BubbleMetadata metadata = bubble.Metadata;
				if (metadata.queuedToPop)
				{
					// The countdown is driven by frame time, so a delay of 0.15 lasts 0.15 seconds
					// of simulated time.
					metadata.popDelay -= Time.deltaTime;
					if (metadata.popDelay <= 0)
					{
						// This spreads the pop to same-color neighbors with a fixed delay, which
						// gives a timed chain through the group.
						foreach (Bubble other in bubble.Neighbors)
						{
							if (AreConnectable(bubble, other))
							{
								QueuePop(other, popDelay);
							}
						}
						bubble.RemoveAllNeighbors();

						pops.Add(bubble);
					}
				}
			}

			// The popped bubbles stay in the set until the task runs, so the next grouping still
			// contains them, but without the neighbor links they held.
			if (pops.Count > 0)
			{
				PopsTask(pops);
			}

			// Compute again after all the potential pops above
			newGroups.Compute(bubbles, (BubbleMetadata metadata, Group group) => metadata.newGroup = group, (BubbleMetadata metadata, Group group) => metadata.newColorGroup = group);

			// Compute the change between the two orders by comparing the group membership of the two
			// reorderings above.  That is, produce a list of bubbles that specify which newly formed
			// groups should be merged or split apart.
			changes.Compute(() => oldGroups.Regular, () => newGroups.Regular, (BubbleMetadata metadata) => metadata.oldGroup, (BubbleMetadata metadata) => metadata.newGroup);
			// Both Changes objects rely on the old and new metadata fields set by the two Compute
			// calls above. The message below carries these pooled objects, which are valid only
			// until Cleanup.
			colorChanges.Compute(() => oldGroups.Colors, () => newGroups.Colors, (BubbleMetadata metadata) => metadata.oldColorGroup, (BubbleMetadata metadata) => metadata.newColorGroup);

			// Send the results of the physics computation to the rest of the game thus far.
			PhysicsResultsTask(new PhysicsResultsMessage(oldGroups, newGroups, changes, colorChanges));
		}

		/// <summary>
		/// Everything queued during the step runs here, in priority order.
		/// </summary>
		private void DispatchTasks()
		{
			tasks.Sort(SortTasks);
			foreach (Task task in tasks)
			{
				task.action();
			}
		}

		/// <summary>
		/// Must run after DispatchTasks. It returns every group, change and task to its pool and
		/// clears the inputs, so the next step starts empty.
		/// </summary>
		private void Cleanup()
		{
			foreach (Bubble bubble in bubbles)
			{
				bubble.Metadata.Reset();
			}
			foreach (Task task in tasks)
			{
				taskPool.Reclaim(task);
			}
			tasks.Clear();
			changes.Reset();
			colorChanges.Reset();
			oldGroups.Reset();
			newGroups.Reset();

			pendingCollisions.Clear();
			bubbleCollisions.Clear();
			wallCollisions.Clear();
			floorCollisions.Clear();
			pops.Clear();
		}

		/// <summary>
		/// Toggles the simulation of each bubble's rigidbody and records the new state, so the next
		/// step with the same state runs normally or stays idle.
		/// </summary>
		private void HandlePausing()
		{
			foreach (Bubble bubble in bubbles)
			{
				Rigidbody2D rigidbody = bubble.gameObject.GetComponent<Rigidbody2D>();
				if (rigidbody != null)
				{
					rigidbody.simulated = !arePaused;
				}
			}

			wasPaused = arePaused;
		}
	}
}
