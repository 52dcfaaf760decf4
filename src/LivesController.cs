/*
 * Keeps the player's lives, which come back one per 30 minutes up to five. The saved Lives record
 * holds the count and lastTimestamp. lastTimestamp is the UTC tick time from which the next life
 * is measured, or 0 when lives are full. Update credits each whole cooldown that has passed since
 * then, ConsumeLife and RefillLives change the count and save, and OnGetLivesState reports the
 * time left until the next life. Every change is announced with LivesChangedMessage.
 */
namespace DragonPop
{
    using UnityEngine;
    using System;
    using Larva;

    public class LivesController : MessageBehaviour
    {
        [Inject]
        public UserdataController UserdataController { get; set; }

        public class LivesState
        {
            public int maxLives;
            public int lives;
            public TimeSpan? cooldown;
        }

        const int maxLives = 5;

        /// <summary>
        /// Assigned in Setup; the properties, Update and the message handler all read it, so Setup
        /// must run first.
        /// </summary>
        Userdata.Lives userdata = null;

        long cooldownInTicks = (new TimeSpan(0, 30, 0)).Ticks;

        public int MaxLives { get { return maxLives; } }
        public int Lives { get { return userdata.lives; } }
        public int MissingLives { get { return maxLives - userdata.lives; } }
        public bool HasMaxLives { get { return userdata.lives >= maxLives; } }
        public bool HasLives { get { return userdata.lives > 0; } }

        public override void Setup()
        {
            base.Setup();

            if (UserdataController != null && UserdataController.TheUserdata != null && UserdataController.TheUserdata.lives != null)
            {
                userdata = UserdataController.TheUserdata.lives;
            }
            else
            {
                userdata = new Userdata.Lives();
                userdata.lives = maxLives;
                userdata.lastTimestamp = 0;
            }

            // Credits any cooldowns that passed since the saved timestamp, such as time when the
            // game was not running.
            Update();
        }

        #region Messages

        [Messages.MessageAttribute]
        public void OnGetLivesState(GetLivesStateMessage message)
        {
            var state = message.state;

            state.maxLives = maxLives;
            state.lives = userdata.lives;

            if(userdata.lives < maxLives)
            {
                var timestamp = userdata.lastTimestamp;
                var now = DateTime.UtcNow.Ticks;
                var cooldown = cooldownInTicks;

                // Time left is the cooldown minus the elapsed time; for example, 12 minutes after
                // the timestamp it reports 18 minutes. It is not clamped, so it goes negative once
                // the cooldown has passed and before Update credits the life.
                state.cooldown = new TimeSpan(cooldown - (now - timestamp));
            }
            else
            {
                state.cooldown = null;
            }
        }

        #endregion

        public void Update()
        {
            var timestamp = userdata.lastTimestamp;
            var now = DateTime.UtcNow.Ticks;
            var cooldown = cooldownInTicks;

            var lives = 0;
            // Moves timestamp forward one cooldown for each earned life, until lives reach five or
            // less than a full cooldown remains. Example: 3 lives and 65 minutes elapsed add 2
            // lives, reaching 5.
            for(; userdata.lives + lives < maxLives && (now - timestamp) > cooldown; timestamp += cooldown, lives++) ;
            if(lives > 0)
            {
                userdata.lives += lives;
                // When still short of five, the new timestamp is now rather than the stepped
                // value. Example: with 1 life and 65 minutes elapsed, 2 lives are added and the
                // spare 5 minutes are dropped.
                userdata.lastTimestamp = (userdata.lives == maxLives) ? 0 : now;
            }

            // Sent on every Update while lives are below five, even when no life was added.
            if (lives > 0 || userdata.lives < maxLives)
            {
                this.SendMessage(new LivesChangedMessage());
            }
        }

        public bool ConsumeLife()
        {
            if(HasLives == false)
            {
                return false;
            }

            // Dropping below full starts the cooldown clock now; if lives are already below full,
            // the running cooldown is kept.
            if (HasMaxLives)
            {
                userdata.lastTimestamp = DateTime.UtcNow.Ticks;
            }

            userdata.lives--;
            if (UserdataController != null)
            {
                UserdataController.Save();
            }

            this.SendMessage(new LivesChangedMessage());
            return true;
        }

        public bool RefillLives()
        {
            if (HasMaxLives)
            {
                return false;
            }

            // Counted before the refill so LivesRefilledMessage carries the number of lives added,
            // for example 2 when refilling from 3.
            int missing = MissingLives;

            userdata.lives = maxLives;
            userdata.lastTimestamp = 0;
            if (UserdataController != null)
            {
                UserdataController.Save();
            }

            this.SendMessage(new LivesChangedMessage());
            this.SendMessage(new LivesRefilledMessage(missing));
            return true;
        }
    }
}
