/*
 * Turns the digital-output entry of a status reply into a list of Dout objects, choosing one of
 * two encodings by the caller's dynamicDoutsSupported flag. Map finds the entry by its fixed key,
 * casts its value to StatusData and passes it on. MapDynamicDouts reads it as a two-byte bit
 * field, while MapDefaultDouts parses it as a digit-count string. A missing entry or a malformed
 * value gives an empty list rather than an error.
 */
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using SerialPortWrapper;
using System.Collections.Generic;
using System.Linq;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers
{
    public class DoutsMapper : IDoutsMapper
    {
        private const uint DefaultDoutId = 783;
        private const uint DynamicDoutId = 791;

        public ICollection<Dout> Map(List<ResponseValue> responseValues, bool dynamicDoutsSupported)
        {
            if (dynamicDoutsSupported)
            {
                // Only the key for the chosen encoding is looked up, so when dynamic outputs are
                // supported an entry under DefaultDoutId is ignored.
                ResponseValue dynamicDout = responseValues.FirstOrDefault(x => x.Key.Equals(DynamicDoutId));

                if (dynamicDout == default(ResponseValue))
                    return new List<Dout>();

                UI.Core.Communication.Responses.AdvancedResponses.StatusData statusData = (UI.Core.Communication.Responses.AdvancedResponses.StatusData)dynamicDout.Value;

                return MapDynamicDouts(statusData);
            }

            ResponseValue defaultDout = responseValues.FirstOrDefault(x => x.Key.Equals(DefaultDoutId));

            if (defaultDout == default(ResponseValue))
                return new List<Dout>();

            UI.Core.Communication.Responses.AdvancedResponses.StatusData defaultStatusData = (UI.Core.Communication.Responses.AdvancedResponses.StatusData)defaultDout.Value;

            return MapDefaultDouts(defaultStatusData);
        }

        private ICollection<Dout> MapDynamicDouts(UI.Core.Communication.Responses.AdvancedResponses.StatusData dynamicDoutValue)
        {
            List<Dout> douts = new List<Dout>();

            byte[] bytes = dynamicDoutValue.ByteValue;

            // Byte 1 picks which output bits are reported and byte 0 gives their states. For
            // example, {0x05, 0x07} yields ids 0, 1 and 2 as ON, OFF and ON, and any length other
            // than two gives an empty list.
            if (bytes.Length != 2)
                return douts;

            const int bitLength = 8;

            for (int i = 0; i < bitLength; i++)
            {
                if (!IsBitSet(bytes[1], i))
                    continue;

                Dout dout = new Dout
                {
                    Id = i,
                    State = (IsBitSet(bytes[0], i)) ? DoutState.ON : DoutState.OFF
                };

                douts.Add(dout);
            }

            return douts;
        }

        private ICollection<Dout> MapDefaultDouts(UI.Core.Communication.Responses.AdvancedResponses.StatusData defaultDoutValue)
        {
            List<Dout> douts = new List<Dout>();

            string state = defaultDoutValue.ConvertedValue.ToString();

            if (state.Length < 1)
                return douts;

            if (!char.IsNumber(state[0]))
                return douts;

            // The leading digit is the output count and the following characters are the states by
            // position. For example, "3101" gives ids 0 to 2 as ON, OFF and ON, while "31" is too
            // short and gives nothing. Any character other than '1' counts as OFF, and extra
            // characters are ignored.
            int length = state[0] - '0';

            if (state.Length - 1 < length)
                return douts;

            for (int i = 1; i <= length; i++)
            {
                Dout dout = new Dout
                {
                    Id = i - 1,
                    State = (state[i] == '1') ? DoutState.ON : DoutState.OFF
                };

                douts.Add(dout);
            }

            return douts;
        }

        private bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }
    }
}
