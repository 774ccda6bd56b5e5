using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    public partial class PreferencesFragment
    {
        /// <summary>
        /// Links the phone to a course. A PIN is first exchanged for the course's API key:
        /// POST link-mobile {"pin": "..."} without Authorization answers 201 with
        /// {"api_key": "..."}, 404 for an unknown PIN. A QR code carries the key itself. The old
        /// course's data is dropped (the caller has asked about unsent changes), the key is
        /// stored and the course and its sessions are downloaded; if that fails, the key is
        /// dropped again so the phone stays unlinked.
        /// </summary>
        private async void SendLinkPincodeAsync(string pincode, string APIKey)
        {
            // The user may leave the settings tab while the course downloads; the activity stays.
            MainActivity activity = Activity as MainActivity;
            if (APIKey == null)
            {
                JObject body = new JObject();
                body.Add("pin", pincode);

                try
                {
                    var response = await WebHelper.MakePostRequest("link-mobile", body.ToString());
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        JObject jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                        APIKey = (string)jsonObject["api_key"];
                    }
                    else if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                    {
                        ShowError(Resources.GetText(Resource.String.pinIsInvalid));
                        return;
                    }
                    else if (response != null)
                    {
                        ShowHttpError(response.StatusCode);
                        return;
                    }
                }
                catch (HttpRequestException)
                {
                    ShowError(Resources.GetText(Resource.String.httpResponseFailed));
                    return;
                }
            }

            if (string.IsNullOrEmpty(APIKey))
                return;

            // The recorder chosen on this phone stays selected.
            Course.ClearCourse(true, false);
            Preferences.Set(Resources.GetString(Resource.String.dalnodex_api_key), APIKey);

            // Shows the error itself when the download fails.
            await GetCourseData();

            if (Repository.GetCourseSettings() == null)
            {
                Course.ClearCourse(true, false);
            }
            else
            {
                await SendBondedDevice();
            }

            if (IsAdded)
                UpdateLinkSection();
            activity?.UpdateNavigation();
            activity?.UpdateNavSwitch();
        }
    }
}
