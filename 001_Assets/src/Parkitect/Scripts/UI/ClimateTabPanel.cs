using System;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	/// <summary>
	/// Edits the park's twelve-month climate. The user either picks a preset or the trailing
	/// "Custom" entry, whose advanced sliders edit the selected month in place.
	/// </summary>
	public class ClimateTabPanel : MonoBehaviour {

		[SerializeField] private Dropdown monthsDropdown;
		[SerializeField] private Slider sunnySlider;
		[SerializeField] private Slider cloudySlider;
		[SerializeField] private Slider rainySlider;
		[SerializeField] private Slider stormySlider;
		[SerializeField] private RangeSlider temperatureSlider;
		[SerializeField] private Text temperatureText;
		[SerializeField] private RectTransform advancedRectTransform;
		[SerializeField] private Dropdown presetsDrowdown;

		private WeatherController weatherController;

		void Awake() {
			weatherController = GameController.Instance.park.weatherController;
			
			// Dropdown entries follow the order of presets.Keys, with "Custom" appended last. So
			// index presets.Count always means custom, and updatedPreset depends on Keys keeping
			// this order.
			var presetNames = new List<string>(weatherController.presets.Keys);
			presetNames.Add(I18N.GetString("Custom"));
			
			// add the climate presets dropdown
			presetsDrowdown.AddOptions(presetNames);
			presetsDrowdown.onValueChanged.AddListener(updatedPreset);
			
			// init the month dropdown and set its listener
			monthsDropdown.AddOptions(Calendar.getMonthNames());
			monthsDropdown.onValueChanged.AddListener(loadMonth);

			// set the update listeners for each slider
			sunnySlider.onValueChanged.AddListener(updatedSunny);
			cloudySlider.onValueChanged.AddListener(updatedCloudy);
			rainySlider.onValueChanged.AddListener(updatedRainy);
			stormySlider.onValueChanged.AddListener(updatedStormy);

			temperatureSlider.onValueChanged.AddListener(updatedTemperature);
			
			advancedRectTransform.gameObject.SetActive(false);
			// The preset listener is already attached here. If a preset other than the first
			// matches, updatedPreset fires and reapplies that preset, or takes the custom path for
			// a non-matching climate.
			selectPreset();
			
			// preload with values for Jan.
			loadMonth(0);
		}

		private void updatedPreset(int presetIndex) {
			// if the last option is selected ("custom"), show the advanced sliders
			if(presetIndex == weatherController.presets.Count) {
				// The month must be set before loadMonth runs, because slider listeners fired
				// while loading write into monthsDropdown.value's month. loadMonth is still called
				// directly because the dropdown raises no change event when the value was already
				// 0.
				monthsDropdown.value = 0; // reset month value
				loadMonth(0);
				advancedRectTransform.gameObject.SetActive(true);
			}
			else {
				advancedRectTransform.gameObject.SetActive(false);
				// This index lines up with the dropdown because both come from the same Keys
				// order.
				var climate = weatherController.presets.Keys.ElementAt(presetIndex);
				weatherController.setPreset(climate);
			}
			
		}

		/// <summary>
		/// Finds the first preset whose 12 months all equal the current climate. With no match,
		/// index ends at presets.Count, the "Custom" entry. For example, with 3 presets and no
		/// match, index is 3.
		/// </summary>
		private void selectPreset() {
			var index = 0;
			// go through each preset
			foreach(var months in weatherController.presets.Values) {
				var allMatch = true;
				
				// go through each month
				for(var i=0; i<12; i++) {
					var month = months[i];
					var myMonth = weatherController.Climate[i];
					if(!month.Equals(myMonth)) {
						allMatch = false;
						break;
					}
				}
				
				// we found a match
				if(allMatch)
					break;
				
				index++;
			}
			
			// choose a custom value
			presetsDrowdown.value = index;
			
			// if its the last option, its a custom one, show the advanced sliders
			advancedRectTransform.gameObject.SetActive(index == weatherController.presets.Count);
		}

		/// <summary>
		/// Load the month specified. Updates all the relevant
		/// sliders and control elements.
		/// </summary>
		/// <param name="month">Index of the month to load</param>
		private void loadMonth(int month) {
			WeatherController.WeatherMonth wMonth = weatherController.Climate[month];

			// Weather types missing from this month leave their sliders at the previous values.
			// Assigning a slider value fires its listener, which writes the same rate back into
			// this month.
			foreach(var weather in wMonth.Weathers) {
				if(weather is WeatherController.Sunny)
					sunnySlider.value = weather.Rate;
				else if(weather is WeatherController.Cloudy)
					cloudySlider.value = weather.Rate;
				else if(weather is WeatherController.Rainy)
					rainySlider.value = weather.Rate;
				else if(weather is WeatherController.Stormy)
					stormySlider.value = weather.Rate;
			}
			
			temperatureSlider.set(wMonth.MinTemperature, wMonth.MaxTemperature);
			
			temperatureText.text = I18N.GetString("{0} - {1}", TextUtility.formatTemperature(wMonth.MinTemperature), TextUtility.formatTemperature(wMonth.MaxTemperature));
		}

		/// <summary>
		/// Update a weather based on its type id. Creates a new weather object if not present.
		/// </summary>
		/// <param name="newValue">New weather rate</param>
		/// <param name="weatherType">Type of the weather</param>
		private void updateWeather(float newValue, Type weatherType) {
			// Edits the month currently chosen in the dropdown.
			var wMonth = weatherController.Climate[monthsDropdown.value];

			foreach(var weather in wMonth.Weathers) {
				if(weather.GetType() == weatherType) {
					weather.Rate = newValue;
					return;
				}
			}

			// if we did not find a weather, add it ourselfs!
			var w = Activator.CreateInstance(weatherType) as WeatherController.WeatherType;
			// weatherType must derive from WeatherController.WeatherType and have a parameterless
			// constructor.
			w.Rate = newValue;
			wMonth.Weathers.Add(w);
		}

		/// <summary>
		/// Callback for updating the sunny weather.
		/// </summary>
		/// <param name="newValue">New weather rate</param>
		private void updatedSunny(float newValue) {
			updateWeather(newValue, typeof(WeatherController.Sunny));
		}

		/// <summary>
		/// Callback for updating the rainy weather
		/// </summary>
		/// <param name="newValue">New weather rate</param>
		private void updatedRainy(float newValue) {
			updateWeather(newValue, typeof(WeatherController.Rainy));
		}

		/// <summary>
		/// Callback for updating the cloudy weather
		/// </summary>
		/// <param name="newValue">New weather rate</param>
		private void updatedCloudy(float newValue) {
			updateWeather(newValue, typeof(WeatherController.Cloudy));
		}

		/// <summary>
		/// Callback for updating the stormy weather
		/// </summary>
		/// <param name="newValue">New weather rate</param>
		private void updatedStormy(float newValue) {
			updateWeather(newValue, typeof(WeatherController.Stormy));
		}

		/// <summary>
		/// Called to update the temperature range for the current month.
		/// </summary>
		/// <param name="min">Minimum temperature</param>
		/// <param name="max">Maximum temperature</param>
		private void updatedTemperature(float min, float max) {
			// Writes into the selected month and refreshes the label with the same format
			// loadMonth uses.
			WeatherController.WeatherMonth wMonth = weatherController.Climate[monthsDropdown.value];
			wMonth.MinTemperature = min;
			wMonth.MaxTemperature = max;

			temperatureText.text = I18N.GetString("{0} - {1}", TextUtility.formatTemperature(min), TextUtility.formatTemperature(max));
		}
	} 
}
