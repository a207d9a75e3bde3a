/*
 * Runs queued actions one at a time. Adding to an empty queue starts the new action at once. The
 * running action stays at the head until a completion callback dequeues it and starts the next
 * one.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace dratania.APIs
{
    public class APITaskQueue
    {
        public Queue<Action> Tasks { get; set; }

        public APITaskQueue()
        {
            Tasks = new Queue<Action>();
        }

        public void Add(API api, Action taskItem)
        {
            api.CallBack_InQueue = OneApiWorked;
            Tasks.Enqueue(taskItem);
            // Count is 1 only when the queue was empty before this add, so nothing else is
            // running. Any other item waits until OneApiWorked reaches it.
            if (Tasks.Count == 1)
            {
                Tasks.Peek().Invoke();
            }
        }

        public void StartWorking()
        {
            Tasks.Peek().Invoke();
        }

        public bool Contains(Action item)
        {
            return Tasks.Contains(item);
        }

        public void OneApiWorked(Models.NetWorker.ResponseStatus responseCode, HttpStatusCode httpStatus)
        {
            Tasks.Dequeue();
            if (Tasks.Count > 0)
            {
                Tasks.Peek().Invoke();
            }
        }

        public void OneApiWorked()
        {
            Tasks.Dequeue();
            if (Tasks.Count > 0)
            {
                Tasks.Peek().Invoke();
            }
        }
    }
}
