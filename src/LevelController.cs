/*
 * Combines static level data with the player's saved progress. Setup takes the saved level records
 * from UserdataController, or starts with an empty set, and loads the habitat data sorted by
 * order. GetHabitat builds a fixed 36-slot view of one habitat with level numbers, saved stars and
 * scores, and lock flags. CompleteLevel merges a finished level's result into the saved records
 * and saves them. Records are keyed by each level's metascene Guid.
 */
namespace DragonPop
{
    using UnityEngine;
    using System.Collections.Generic;
    using Larva;

    public class LevelController : MessageBehaviour
    {
        [Inject]
        public UserdataController UserdataController { get; set; }
        [Inject]
        public DataController DataController { get; set; }

        public class LevelState
        {
            public string habitat;
            public MetaSceneData metascene;
            public int level;
            public int stars;
            public int score;
            public bool completed;
            public bool locked = true;
        }

        public class HabitatState
        {
            public string name;
            public List<LevelState> levels = new List<LevelState>();
        }

        public class CompletionState
        {
            public MetaSceneData metascene;
            public int stars;
            public int score;
        }

        const int levelsPerHabitat = 36;

        /// <summary>
        /// Either the object held by UserdataController or a new empty one made in Setup.
        /// </summary>
        Userdata.Levels userdata;
        List<HabitatData> habitats = new List<HabitatData>();

        public override void Setup()
        {
            base.Setup();

            if(UserdataController != null && UserdataController.TheUserdata != null && UserdataController.TheUserdata.levels != null)
            {
                userdata = UserdataController.TheUserdata.levels;
            }
            else
            {
                userdata = new Userdata.Levels();
            }

            if(DataController != null)
            {
                // Fills the list in place; it is then sorted by ascending order, which is also the
                // order GetHabitatNames returns.
                DataController.GetByType<HabitatData>(ref habitats);
                habitats.Sort(SortHabitats);
            }
        }

        int SortHabitats(HabitatData x, HabitatData y)
        {
            return (x.order.CompareTo(y.order));
        }

        HabitatData GetHabitatDataByName(string name)
        {
            foreach(var habitat in habitats)
            {
                if(habitat.HabitatName == name)
                {
                    return habitat;
                }
            }
            return null;
        }

        public List<string> GetHabitatNames()
        {
            var names = new List<string>();
            foreach(var habitat in habitats)
            {
                names.Add(habitat.HabitatName);
            }
            return names;
        }

        // you should rarely need levels, so when needed, it's simpler to just return the whole thing
        //  versus doing a bunch of work in the messages
        public HabitatState GetHabitat(string name)
        {
            var state = new HabitatState();

            // There are always 36 slots whatever the habitat holds; slots beyond its data keep a
            // null metascene and stay locked.
            for(int i = 0, max = levelsPerHabitat; i < max; ++i)
            {
                state.levels.Add(new LevelState());
            }

            // set up data
            var habitat = GetHabitatDataByName(name);
            if(habitat != null)
            {
                state.name = habitat.HabitatName;
                // Levels past the 36th are ignored.
                for(int i = 0, max = Mathf.Min(levelsPerHabitat, habitat.Levels.Count); i < max; ++i)
                {
                    var level = state.levels[i];
                    level.habitat = habitat.HabitatName;
                    level.metascene = habitat.Levels[i];
                    // Global level number. Example: Order 2 and index 4 give 36 * 2 + 5 = 77.
                    level.level = (levelsPerHabitat * habitat.Order) + (i + 1);
                }
            }

            // set up userdata
            if(userdata != null)
            {
                for(int i = 0, max = levelsPerHabitat; i < max; ++i)
                {
                    var level = state.levels[i];
                    // A level counts as completed as soon as any saved record exists for its Guid.
                    if(level.metascene != null && userdata.levels.ContainsKey(level.metascene.Guid) == true)
                    {
                        var levelUserdata = userdata.levels[level.metascene.Guid];
                        level.stars = levelUserdata.stars;
                        level.score = levelUserdata.score;
                        level.completed = true;
                    }
                }
            }

            // set up locked state
            for(int i = 0, max = levelsPerHabitat; i < max; ++i)
            {
                var level = state.levels[i];
                // The first slot unlocks when it has data; each later slot also needs the previous
                // one completed and unlocked. Example: with levels 1 and 2 completed, slots 1 to 3
                // are unlocked and 4 onward are locked.
                if(i == 0)
                {
                    level.locked = (level.metascene == null);
                }
                else
                {
                    var prev = state.levels[i - 1];
                    level.locked = (level.metascene == null || (prev.completed == false || prev.locked == true));
                }
            }
            
            return state;
        }

        public bool CompleteLevel(CompletionState state)
        {
            if(state == null || state.metascene == null)
            {
                return false;
            }

            // A record is created on first completion; after that, the fields of an existing
            // record only ever increase.
            Userdata.Level level = null;
            if(userdata.levels.ContainsKey(state.metascene.Guid) == true)
            {
                level = userdata.levels[state.metascene.Guid];
            }
            else
            {
                level = new Userdata.Level();
                userdata.levels[state.metascene.Guid] = level;
            }

            // Best stars and best score are kept separately, so they can come from different runs.
            // Example: saved 2 stars and 900, new 3 stars and 800, gives 3 stars and 900.
            if(state.stars > level.stars)
            {
                level.stars = state.stars;
            }
            if(state.score > level.score)
            {
                level.score = state.score;
            }

            if(UserdataController != null)
            {
                UserdataController.Save();
            }

            // Returns true whenever a record was found or made, even if the new result improved
            // nothing.
            return true;
        }
    }
}
