/*
 * Merges co-executor and observer users into one participant list, tagging each user with the
 * matching role constant from Settings. Co-executors come first, then observers, each in
 * collection order. A null collection counts as empty, so two nulls give an empty list.
 */
using System.Collections.Generic;

namespace SmartManager.Helpers
{
    using Model;
    using Common.CoreStandard.Model;
    using System.Collections.ObjectModel;

    public class ParticipantHelper
    {
        public static List<Participant> GetParticipants(ObservableCollection<User> coExecutors, ObservableCollection<User> observers)
        {
            var result = new List<Participant>();

            foreach (var user in coExecutors ?? new ObservableCollection<User>())
            {
                result.Add(new Participant(user.Id, user.Name, Settings.CoExecutorRole));
            }

            foreach (var user in observers ?? new ObservableCollection<User>())
            {
                result.Add(new Participant(user.Id, user.Name, Settings.ObserverRole));
            }

            return result;
        }
    }
}
