/*
 * Holds one shared MQTT client for a broker whose host and port come from system parameters, and
 * publishes objects to it as JSON. Connect must succeed before PublishInfo, and SetInstanceNull
 * drops the instance and disconnects its client. Errors are logged; Connect and PublishInfo then
 * return false.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using M2Mqtt = uPLibrary.Networking.M2Mqtt;


namespace Jalsaria.MqttService
{
    public class MqttClientService
    {
        private static readonly object LockHelper = new object();
        private static volatile MqttClientService _instance = null;
        /// <summary>
        /// Double-checked locking: the volatile field lets the unlocked check see a finished
        /// instance, and the second check under the lock stops two threads from each creating one.
        /// </summary>
        public static MqttClientService CreateInstance()
        {
            if (_instance == null)
            {
                lock (LockHelper)
                {
                    if (_instance == null)
                    {
                        _instance = new MqttClientService();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// The field is cleared before disconnecting, so a later CreateInstance builds a new
        /// client.
        /// </summary>
        public void SetInstanceNull()
        {
            _instance = null;
            if (SubscribeClient != null && SubscribeClient.IsConnected)
            {
                SubscribeClient.Disconnect();
            }
        }

        public M2Mqtt.MqttClient SubscribeClient
        {
            get;
            set;
        }

        public MqttClientService()
        {
            try
            {
                // If a key is missing or the port text is not a number, SubscribeClient stays null
                // and Connect then fails into its catch, returning false.
                SubscribeClient = new M2Mqtt.MqttClient(Global.DictSystemParam["100201"], int.Parse(Global.DictSystemParam["100202"]));
                
            }
            catch (Exception ex)
            {
                ObriRel.LogHelper.ErrorLog("MqttClientService Error:", ex);
            }
        }

        public bool Connect()
        {
            bool flag = false;
            try
            {
                if (SubscribeClient.IsConnected)
                {
                    return true;
                }
                // The taxpayer sequence is sent as both user name and password.
                SubscribeClient.Connect(Global.ClientId, Global.TaxpayerSeq, Global.TaxpayerSeq);
                if (SubscribeClient.IsConnected)
                {
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                ObriRel.LogHelper.ErrorLog("Mqtt Connect Error:", ex);
            }
            return flag;
        }

        public bool PublishInfo(String targetId, Object msg)
        {
            bool flag = false;
            try
            {
                string jsonString = JsonConvert.SerializeObject(msg);

                // QoS 1 with the retain flag set, so the broker keeps this message as the last one
                // on the topic targetId.
                SubscribeClient.Publish(targetId, Encoding.UTF8.GetBytes(jsonString), M2Mqtt.Protocol.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, true);
                flag = true;
            }
            catch (Exception ex)
            {
                ObriRel.LogHelper.ErrorLog("Mqtt PublishInfo Error:", ex);
            }
            return flag;
        }


    }
}
