/*
 * Sends strings through a GenericMessageModel and queues the ones read back from the network.
 * TransmitMessage stores the text and bumps incrementor, so the model changes even when msg equals
 * the previous text. When the model reports it has read properties, NetworkModelUpdated enqueues
 * latestMessage unless the model is fresh. Consumers dequeue from the public queue themselves.
 */
using System.Collections.Generic;
using Normal.Realtime;

namespace jalrolix.net {
    public class GenericMessageQueue : RealtimeComponent<GenericMessageModel> {
        protected override void OnRealtimeModelReplaced(GenericMessageModel previousModel,
            GenericMessageModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.onDidReadProperties -= NetworkModelUpdated;
            }

            // Subscribe for updates on the new model
            if (currentModel != null) {
                // Hooked to onDidReadProperties rather than a per-property change event, so each
                // read notification produces one OnMessageReceived call.
                currentModel.onDidReadProperties += NetworkModelUpdated;
            }
        }

        private void NetworkModelUpdated() {
            // Ignore any updates to the model when it's fresh; nothing has changed.
            if (model.isFreshModel) return;

            OnMessageReceived();
        }

        public void TransmitMessage(string msg) {
            model.latestMessage = msg;
            model.incrementor += 1;
        }

        protected virtual void OnMessageReceived() {
            // Virtual, so a subclass can handle latestMessage differently instead of queueing it.
            queue.Enqueue(model.latestMessage);
        }

        public Queue<string> queue = new Queue<string>();
    }
}
