/*
 * Smart home item that shows a text status and reads and writes its value as plain UTF-8 strings,
 * with no further conversion.
 */
using System.Reactive.Linq;
using System.Text;
using quadaRa.Core.Services.SmartHome;

namespace quadaRa.Core.ViewModels.Items.SmartHome
{
    public class StatusItem : SmartHomeBaseItem<string>
    {
        public StatusItem(IComponent component) : base(component)
        {
        }

        protected override string DeserializeValue(byte[] payload) => Encoding.UTF8.GetString(payload);

        protected override byte[] SerializeValue(string value) => Encoding.UTF8.GetBytes(value);
    }
}
