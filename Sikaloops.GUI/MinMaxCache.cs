using System;
using System.Collections.Generic;

namespace Sikaloops.GUI
{
	/// <summary>
	/// Keeps the lowest and highest sample of each pixel column, per run of columns and zoom, until
	/// the waveform reports a change.
	/// </summary>
	public class MinMaxCache : IDisposable
	{
		public struct MinMax
		{
			public float MinNormalized;
			public float MaxNormalized;
		}

		IWaveform waveform;
		Dictionary<Tuple<int, int, int>, MinMax[]> runs = new Dictionary<Tuple<int, int, int>, MinMax[]>();

		public MinMaxCache( IWaveform w )
		{
			waveform = w;
			waveform.OnLengthChanged		+= waveform_OnLengthChanged;
			waveform.OnRangeInvalidated		+= waveform_OnRangeInvalidated;
		}

		public void Dispose()
		{
			waveform.OnLengthChanged		-= waveform_OnLengthChanged;
			waveform.OnRangeInvalidated		-= waveform_OnRangeInvalidated;
		}

		void waveform_OnLengthChanged()
		{
			runs.Clear();
		}

		void waveform_OnRangeInvalidated( int i, int length )
		{
			runs.Clear();
		}

		/// <summary>
		/// Gives count columns from column on, samplesPerPixel samples each. The wave's last column
		/// may hold fewer samples, and columns past its end are left out.
		/// </summary>
		public MinMax[] GetPoints( int column, int count, int samplesPerPixel )
		{
			var key = Tuple.Create( column, count, samplesPerPixel );
			MinMax[] mm;
			if( runs.TryGetValue( key, out mm ) )
				return mm;

			int start = column * samplesPerPixel;
			int length = Math.Max( 0, Math.Min( count * samplesPerPixel, waveform.Length - start ) );
			short[] s = length > 0 ? waveform.GetSamples( start, length ) : new short[ 0 ];
			mm = new MinMax[ (length + samplesPerPixel - 1) / samplesPerPixel ];
			for( int i = 0 ; i < mm.Length ; i++ )
			{
				int min = short.MaxValue;
				int max = short.MinValue;
				for( int j = i * samplesPerPixel ; j < Math.Min( (i + 1) * samplesPerPixel, length ) ; j++ )
				{
					min = Math.Min( min, s[ j ] );
					max = Math.Max( max, s[ j ] );
				}
				mm[ i ].MinNormalized = min / 32768f;
				mm[ i ].MaxNormalized = max / 32768f;
			}
			runs[ key ] = mm;
			return mm;
		}
	}
}
