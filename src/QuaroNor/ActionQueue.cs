using System;
using System.Collections.Generic;

namespace QuaroNor
{
    /// <summary>
    /// Something that runs and says when it is done.
    /// </summary>
    public interface GeneralAction
    {
        void start(Action onComplete);
    }

    /// <summary>
    /// Runs its actions one at a time, in order: the next starts when the running one completes.
    /// </summary>
    public class ActionQueue
    {
        private readonly Queue<GeneralAction> actions = new Queue<GeneralAction>();
        private GeneralAction running;

        public void enqueue(GeneralAction action)
        {
            actions.Enqueue(action);
            if (running == null)
            {
                startNext();
            }
        }

        public void clear()
        {
            actions.Clear();
            running = null;
        }

        private void startNext()
        {
            if (actions.Count == 0)
            {
                running = null;
                return;
            }
            GeneralAction action = actions.Dequeue();
            running = action;
            bool completed = false;
            action.start(() =>
            {
                // A late or second completion of an action no longer running is ignored.
                if (completed || running != action)
                {
                    return;
                }
                completed = true;
                startNext();
            });
        }
    }
}
