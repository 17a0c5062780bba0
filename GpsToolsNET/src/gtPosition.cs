/*
 * Keeps one position in two forms that can fall out of step: latitude, longitude and ellipsoid
 * height in a gtDatumCalc, and the easting, northing and zone of a grid. Setting angles marks the
 * grid dirty, and setting easting or northing marks the angles dirty (m_datum_dirty). Each getter
 * first recomputes the stale side through CalcLongLat or CalcGrid, copying any calculator error
 * onto this object. Degrees, minutes and seconds are cached beside the radians and rebuilt
 * whenever the angles change. m_fresh marks a position nobody has read or set, so changing its
 * datum or grid only relabels it.
 */
using System;

namespace GpsToolsNET 
{
    internal unsafe class gtPosition : gtObject
    {

        // object Datum
        private gtDatumCalc m_pDatumCalc ; 

        // altitude above mean sea level
        private double  m_alt_sea_level ; 

        // current latitude in DMS
        private short   m_lat_degrees ;           
        /// <summary>
        /// Like degrees, minutes and seconds are never negative. The hemisphere comes from the sign
        /// of the radian value in m_pDatumCalc.
        /// </summary>
        private short   m_lat_minutes ;           
        /// <summary>
        /// Rounded to thousandths and kept below 60 by carrying into minutes.
        /// </summary>
        private double  m_lat_seconds ; 
        
        // current longitude in DMS
        private short   m_long_degrees ;           
        private short   m_long_minutes ;           
        private double  m_long_seconds ;
        
        // flags for recalc member funcs
        private bool    m_datum_dirty ;
        /// <summary>
        /// True when easting and northing lag behind the angles. Besides m_init, only a successful
        /// CalcGrid, SetEasting or SetNorthing clears it.
        /// </summary>
        private bool    m_grid_dirty ; 

        // if set, no coordinates have been given yet, so changes need no recalc
        private bool    m_fresh ;

        /// <summary>
        /// Once true it stays true, and m_check_license then skips creating a licence object.
        /// </summary>
        private bool    m_license_valid ;

        /// <summary>
        /// A fresh position at 0,0 in the default datum and grid; license_valid true skips the
        /// licence check of SetDatum and SetGrid.
        /// </summary>
        public gtPosition( bool license_valid )
        {
            m_pDatumCalc = new gtDatumCalc();
            m_init();
            // Set after m_init, which clears the licence flag.
            m_license_valid = license_valid ;
        }

        public gtPosition( gtPosition p )
        {
            // The calculator is copied, so the two positions change independently. Dirty and fresh
            // flags are copied too, so a stale side stays stale in the copy until it is read.
            m_pDatumCalc     = new gtDatumCalc( p.m_pDatumCalc );
            m_alt_sea_level  = p.m_alt_sea_level ;
            m_lat_degrees    = p.m_lat_degrees ;
            m_lat_minutes    = p.m_lat_minutes ;
            m_lat_seconds    = p.m_lat_seconds ;
            m_long_degrees   = p.m_long_degrees ;
            m_long_minutes   = p.m_long_minutes ;
            m_long_seconds   = p.m_long_seconds ;
            m_datum_dirty    = p.m_datum_dirty ;
            m_grid_dirty     = p.m_grid_dirty ;
            m_fresh          = p.m_fresh ;
            m_license_valid  = p.m_license_valid ;
        }

        /// <summary>
        /// From NMEA fields: latitude ddmm.mmmm and longitude dddmm.mmmm with their hemisphere
        /// letters, altitude above mean sea level and the geoid separation (their sum is the
        /// ellipsoid height). NMEA gives WGS 84; the position is moved into datum_inx.
        /// </summary>
        public gtPosition( gtString lat , gtString lat_hemi , gtString lon , gtString lon_hemi , double alt_sea_level , double geoid_sep , short datum_inx )
        {
            short  deg = 0 ;
            short  min = 0 ;
            double sec = 0 ;

            m_pDatumCalc = new gtDatumCalc();
            m_init();

            // Splits ddmm.mmmm into whole degrees, whole minutes and seconds. For example,
            // 4807.038 gives 48, 7 and 0.038 × 60 = 2.28 seconds.
            m_parse_nmea_degrees( lat , ref deg , ref min , ref sec );
            // A missing hemisphere is passed as an empty string, whose GetChar(0) is 0, so it
            // counts as north, and for longitude as east.
            SetLatitudeDMS( deg , min , sec , lat_hemi != null ? lat_hemi : new gtString( "" ) );
            m_parse_nmea_degrees( lon , ref deg , ref min , ref sec );
            SetLongitudeDMS( deg , min , sec , lon_hemi != null ? lon_hemi : new gtString( "" ) );

            // Adding the geoid separation to the sea-level altitude gives the ellipsoid height,
            // which the datum shift works on. For example, 545.4 + 46.9 = 592.3 m.
            m_pDatumCalc.altitude = alt_sea_level + geoid_sep ;
            m_alt_sea_level       = alt_sea_level ;

            // The calculator starts in WGS 84, the datum NMEA reports in, so only another datum
            // needs the shift, after which the DMS caches are rebuilt. An unknown datum_inx leaves
            // the angles in WGS 84, with the calculator's error copied here.
            if ( datum_inx != m_pDatumCalc.datumInx )
            {
                m_pDatumCalc.ChangeDatum( datum_inx );
                m_copy_err( m_pDatumCalc );
                m_set_lat_dms();
                m_set_long_dms();
            }
        }

        /// <summary>
        /// The field is nulled afterwards, so a second call does nothing.
        /// </summary>
        public override void Destroy()
        {
            if ( m_pDatumCalc != null )
            {
                if ( m_pDatumCalc.Release() == 0 )
                    m_pDatumCalc.Destroy();
                m_pDatumCalc = null ;
            }
        }

        /// <summary>
        /// Latitude as positive degrees, minutes and seconds with "N" or "S".
        /// </summary>
        public void GetLatitudeDMS( ref short degrees , ref short minutes , ref double seconds , ref gtString hemi )
        {
            m_clear_err();
            // Brings the angles up to date if easting or northing were set. On a calculation error
            // the error stays on this object and the older cached DMS values are returned.
            this.m_recalc_lonlat();
            // Any read ends freshness, so later datum or grid changes convert the position instead
            // of relabelling it.
            m_fresh = false;

            degrees = m_lat_degrees ;
            minutes = m_lat_minutes ;
            seconds = m_lat_seconds ;
            if ( m_pDatumCalc.latitude < 0.0 )
                hemi = new gtString( "S" );
            else
                hemi = new gtString( "N" );
        }

        public void GetLongitudeDMS( ref short degrees , ref short minutes , ref double seconds , ref gtString hemi )
        {
            m_clear_err();
            this.m_recalc_lonlat();
            m_fresh = false;

            degrees = m_long_degrees ;
            minutes = m_long_minutes ;
            seconds = m_long_seconds ;
            if ( m_pDatumCalc.longitude < 0.0 )
                hemi = new gtString( "W" );
            else
                hemi = new gtString( "E" );
        }

        /// <summary>
        /// frm 0 gives the sea-level height, which is 0 after SetAltitude. frm 1 gives the
        /// ellipsoid height in the current datum. Any other value sets the invalid-argument error
        /// and returns 0.
        /// </summary>
        public double GetAltitude(short frm)
        {

            m_clear_err();
            this.m_recalc_lonlat();
            m_fresh = false;


            switch( frm )
            {
                case ( 0 ): // mean sea level
                    return m_alt_sea_level ;

                case ( 1 ): // ellipsoid
                    return m_pDatumCalc.altitude;

            }

            m_set_err(10003,Module.ERRMSG_INVALID_ARGUMENT);
            return 0 ;

        }


        public unsafe gtString GetLatitudeString( short frm )
        {
            
            m_clear_err();
            this.m_recalc_lonlat();
            m_fresh = false;

            
            sbyte hemi=0;
            if ( m_pDatumCalc.latitude < 0.0 )
                hemi = ( sbyte ) 'S' ;
            else
                hemi = ( sbyte ) 'N' ;

            // Only format 0 exists. It is checked after the recalculation, so for a bad frm the
            // invalid-argument error replaces any error the recalculation left.
            if ( frm != 0 )
            {
                m_set_err(10003,Module.ERRMSG_INVALID_ARGUMENT);
                return null ;
            }

            // For example, 48, 7, 2.28 and 'N' give the text 48°07'02.280"N.
            return new gtString( m_lat_degrees, m_lat_minutes, m_lat_seconds, hemi );

        }

        public unsafe gtString GetLongitudeString( short frm )
        {
            
            m_clear_err();
            this.m_recalc_lonlat();
            m_fresh = false;

            
            sbyte hemi;
            if ( m_pDatumCalc.longitude < 0.0)
                hemi = ( sbyte )'W';
            else
                hemi = ( sbyte )'E' ;

            if ( frm != 0 )
            {
                m_set_err(10003,Module.ERRMSG_INVALID_ARGUMENT);
                return null ;
            }

            return new gtString( m_long_degrees, m_long_minutes, m_long_seconds, hemi );

        }

        /// <summary>
        /// Signed radians, with south negative.
        /// </summary>
        public double GetLatitudeRads()
        {

            m_clear_err();
            this.m_recalc_lonlat();
            m_fresh = false;
            return m_pDatumCalc.latitude ;

        }

        public double GetLongitudeRads()
        {

            m_clear_err();
            this.m_recalc_lonlat();
            m_fresh = false;
            return m_pDatumCalc.longitude ;

        }

        public void SetLatitudeRads( double v )
        {
            m_clear_err();
            m_fresh = false;
            // Latitude must lie within ±pi/2. A value outside sets the error and keeps the old
            // latitude, but m_fresh is already cleared.
            if (v > Math.PI / 2 || v < - Math.PI / 2)
            {
                m_set_err(10003,Module.ERRMSG_INVALID_LATITUDE);
            }
            else
            {
                m_pDatumCalc.latitude  = v ;
                m_set_lat_dms()        ; // update to reflect change to this
                m_grid_dirty  = true  ;  // grid will need recalc
                // Angles given directly take precedence over any pending easting or northing, so
                // that pending recomputation is dropped.
                m_datum_dirty = false ;
            }

        }

        public void SetLongitudeRads( double v )
        {
            
            m_clear_err();
            m_fresh = false;
            // No range check here: m_set_long_dms wraps the value into -pi to pi and writes the
            // wrapped value back.
            m_pDatumCalc.longitude = v ;
            m_set_long_dms()       ; // update to reflect change to this
            m_grid_dirty           = true ;  // grid will need recalc
            m_datum_dirty          = false; 

        }

        public double GetLatitudeDecDeg()
        {
            // 57.29577951308232 is 180/pi.
            return GetLatitudeRads() * 57.29577951308232;
        }

        public double GetLongitudeDecDeg()
        {
            return GetLongitudeRads() * 57.29577951308232;
        }

        public void SetLatitudeDecDeg( double v )
        {
            // 0.017453292519943295 is pi/180, so 45 degrees gives 0.785398 rad.
            SetLatitudeRads( v * 0.017453292519943295 )  ; 
        }

        public void SetLongitudeDecDeg( double v )
        {
            SetLongitudeRads( v * 0.017453292519943295 )  ; 
        }

        public void SetLatitudeDMS( double degrees , double minutes , double seconds , gtString hemi  )
        {
            m_clear_err();
            m_fresh = false;
            // Only degrees are checked, against 0 to 90. Minutes and seconds are added as given.
            if( degrees > 90 || degrees < 0 )
            {
                m_set_err(10003,Module.ERRMSG_DEGREES_BETWEEN_0_AND_90);
                return ;
            }

            // The minute and second factors are pi/10800 and pi/648000. For example, 48° 7' 2.28"
            // is 48.1173°, about 0.8398 rad.
            double lat = degrees * 0.017453292519943295 + minutes * 0.0002908882086657216 + seconds * 4.84813681109536e-06;
            
            // Only an upper-case 'S' makes the latitude negative. 's', an empty string or any
            // other letter gives north.
            if ( hemi.GetChar( 0 ) == 'S')
                lat = -lat;

            m_pDatumCalc.latitude  = lat ;
            m_set_lat_dms()       ; // update to reflect change to this
            m_grid_dirty = true   ;  // grid will need recalc
            m_datum_dirty = false ;

        }

        public void SetLongitudeDMS( double degrees , double minutes , double seconds , gtString hemi  )
        {
            m_clear_err();
            m_fresh = false;
            double lon;

            lon = degrees*0.017453292519943295 + minutes*0.0002908882086657216 + seconds*4.84813681109536e-06;
            
            // Only 'W' makes the longitude negative.
            if ( hemi.GetChar( 0 ) == 'W' )
                lon = -lon;



            m_pDatumCalc.longitude = lon ;

            m_set_long_dms()       ; // update to reflect change to this

            m_grid_dirty = true   ;  // grid will need recalc
            m_datum_dirty = false ;

        }

        public void SetAltitude( double alt , short frm )
        {
            m_clear_err();
            m_fresh = false;
            // Only frm 1, the ellipsoid height, is accepted, because no geoid separation is stored
            // here to derive one height from the other.
            if ( frm != 1 ) // only ellipsoid altitude can be set
            {
                m_set_err(10003,Module.ERRMSG_INVALID_ARGUMENT);
                return ;
            }

            m_pDatumCalc.altitude  = alt;
            // set this to zero, because is now less accurate
            m_alt_sea_level        = 0 ;

        }

        public void SetDatum( short datum_inx )
        {
            m_clear_err();
            // The licence is checked until it passes once. A failure leaves the licence error here
            // and changes nothing.
            if ( !m_check_license() )
                return ;

            // Datums 1 to 27 are the rows of the calculator's datum table.
            if ( datum_inx < 1 || datum_inx > 27)
            {
                m_set_err(10003,Module.ERRMSG_UNKNOWN_DATUM);
                return ;
            }

            if ( datum_inx != m_pDatumCalc.datumInx )
            {
                // Nothing has been read or set yet, so the 0,0 angles are simply relabelled in the
                // new datum.
                if ( m_fresh )
                    m_pDatumCalc.datumInx = datum_inx ; // no calc needed
                else
                {
                    // Easting and northing are pending. The datum index is changed first, so they
                    // are read as belonging to the new datum and the angles are derived there: the
                    // grid keeps its numbers and the angles move.
                    if ( m_datum_dirty ) // really should calc
                    {
                        m_pDatumCalc.datumInx = datum_inx ; // set inx and calc
                        this.m_recalc_lonlat();
                    }
                    else
                    {
                        // Lat/lon move here, and the grid is marked dirty, so grid getters
                        // compute it again in the new datum.
                        m_pDatumCalc.ChangeDatum( datum_inx );
                        m_set_lat_dms();
                        m_set_long_dms();
                        m_grid_dirty = true ;  // grid will need recalc
                    }
                }
            }


            
        }

        public short GetDatum()
        {
            m_clear_err();
            m_fresh = false;
            return m_pDatumCalc.datumInx ;
        }

        public double GetEasting()
        {


            m_clear_err();
            // Recomputes only if the angles changed. On a calculation error the old easting is
            // returned and the error stays set.
            m_recalc_grid();
            m_fresh = false;
            return m_pDatumCalc.easting ;

        }

        public double GetNorthing()
        {


            m_clear_err();
            m_recalc_grid();
            m_fresh = false;
            return m_pDatumCalc.northing ;

        }

        public void SetEasting( double v )
        {
            
            m_clear_err();
            m_fresh = false;

            m_pDatumCalc.easting = v ;
            // The grid now leads: it is current by definition, and the angles are derived from it
            // on the next read.
            m_grid_dirty = false     ; 
            m_datum_dirty = true     ;

        }
        
        public void SetNorthing( double v )
        {
            
            m_clear_err();
            m_fresh = false;

            m_pDatumCalc.northing = v ;
            // Same rule as SetEasting, for northing.
            m_grid_dirty = false ; 
            m_datum_dirty = true ;

        }

        public void SetZoneInt( short zone )
        {


            m_clear_err();
            m_fresh = false;

            // Compared with zoneNum, so asking for the zone already shown does nothing, even when
            // that zone was only derived from the longitude and never fixed.
            if ( m_pDatumCalc.zoneNum == zone )
                return ; // no change

            // The fixed zone is dropped first, so a rejected zone, or a State Plane zone, ends
            // with no zone fixed.
            m_pDatumCalc.fixed_utm_zone = 0 ; 

            // grids using numbered zones 1 to 60
            if ( m_pDatumCalc.gridInx != 1 &&
                 m_pDatumCalc.gridInx != 2 &&
                 m_pDatumCalc.gridInx != 13 &&
                 m_pDatumCalc.gridInx != 16 &&
                 m_pDatumCalc.gridInx != 15 &&
                 m_pDatumCalc.gridInx != 28 &&
                 m_pDatumCalc.gridInx != 33 &&
                 m_pDatumCalc.gridInx != 32 &&
                 m_pDatumCalc.gridInx != 47)
            {
                

                // Grid 29 takes zones 1 to 10 and also stores the zone as the fixed zone.
                if( m_pDatumCalc.gridInx == 29)
                {
                    
                    if( zone < 1 || zone > 10)
                    {
                        m_set_err(10003,Module.ERRMSG_INVALID_ZONE);
                        return;
                    }
                    else
                    {
                        // The angles are settled from the old zone's easting and northing before
                        // the zone changes, because CalcLongLat reads zoneNum. The grid is then
                        // recomputed in the new zone on the next read.
                        m_recalc_lonlat() ;
                        m_pDatumCalc.fixed_utm_zone = zone;
                        m_grid_dirty = true;
                    }

                }
                else
                if( m_pDatumCalc.gridInx == gtDatumCalc.GRID_SPCS83)
                {
                    
                    if( m_pDatumCalc.GetSpcs83Inx(zone) == -1)
                    {
                        m_set_err(10003,Module.ERRMSG_INVALID_ZONE);
                        return;
                    }
                    else
                    {
                        // A State Plane zone is kept only in zoneNum, which CalcGrid looks up in
                        // the table.
                        this.m_recalc_lonlat() ;
                        m_grid_dirty = true;
                    }
                }
                else
                if( m_pDatumCalc.gridInx == gtDatumCalc.GRID_SPCS27)
                {
                    
                    if( m_pDatumCalc.GetSpcs27Inx(zone) == -1)
                    {
                        m_set_err(10003,Module.ERRMSG_INVALID_ZONE);
                        return;
                    }
                    else
                    {
                        this.m_recalc_lonlat() ;
                        m_grid_dirty = true;
                    }
                }
                else
                {
                    // Every other grid, for example 34, has no zones.
                    m_set_err(10003,Module.ERRMSG_GRID_DOES_NOT_SUPPORT_ZONES);
                    return;
                }

            }
            else
            {

                // UTM-type grids take zones 1 to 60. A fixed zone overrides the zone of the
                // longitude, so a point at 3° E stays in zone 30 instead of falling into 31.
                if ( zone < 1 || zone > 60 )
                {
                    m_set_err(10003,Module.ERRMSG_INVALID_ZONE);
                    return;
                }
                else
                {
                    // recalc current latitude and longitude to apply changes to zone
                    this.m_recalc_lonlat() ;
                    m_pDatumCalc.fixed_utm_zone = zone;
                    m_grid_dirty = true;
                }
            }

            // Reached only on success. CalcGrid and CalcLongLat read this number for the new zone.
            m_pDatumCalc.zoneNum = zone ;

        }


        // return string for current zone
        public gtString GetZoneStr()
        {
            m_clear_err();
            m_fresh = false;
            return m_pDatumCalc.GetZoneStr();
        }


        public void SetGrid( short grid_inx )
        {
            
            m_clear_err();
            if ( !m_check_license() )
                return ;

            // Grids 1 to 49 pass this check, but only some are projected by the calculator. The
            // others give the unknown-grid error when the grid is first computed.
            if ( grid_inx < 1 || grid_inx > 49)
            {
                m_set_err(10003,Module.ERRMSG_UNKNOWN_GRID);
                return ;
            }

            if ( grid_inx != m_pDatumCalc.gridInx )
            {
                // The angles are settled in the old grid before gridInx changes. Otherwise
                // CalcLongLat would read the old easting and northing through the new projection.
                if ( !m_fresh )
                {
                    this.m_recalc_lonlat();
                    m_grid_dirty = true;
                }
                m_pDatumCalc.gridInx = grid_inx ; // set new grid for recalc
            }


            

        }
        
        public short GetGrid()
        {
            m_clear_err();
            m_fresh = false;
            return m_pDatumCalc.gridInx ;
        }

        /// <summary>
        /// The bool and NMEA constructors run this, leaving a fresh position with both forms
        /// current.
        /// </summary>
        private void m_init()
        {
            
            m_alt_sea_level = 0 ;

            m_datum_dirty   = false ;
            m_grid_dirty    = false ;
            m_fresh         = true  ;

            m_long_degrees  = 0 ;
            m_long_minutes  = 0 ;
            m_lat_minutes   = 0 ;
            m_lat_degrees   = 0 ;
            m_long_seconds  = 0 ;
            m_lat_seconds   = 0 ;

            m_license_valid = false;
            
        }

        // recalculate longitude and latitude from the grid values
        private void m_recalc_lonlat()
        {
            // Only pending easting or northing cause work. After an error the flag stays set, so
            // the next read tries again.
            if ( m_datum_dirty )
            {
                m_pDatumCalc.CalcLongLat();

                // m_copy_err also clears this object's error when the calculator succeeded.
                if ( this.m_copy_err( m_pDatumCalc ) == 0 ) // no error
                {
                    m_set_lat_dms();
                    m_set_long_dms();
                    m_datum_dirty = false ; 
                }

            }
        }

        private void m_recalc_grid()
        {
            
            if ( m_grid_dirty )
            {
                m_pDatumCalc.CalcGrid();
                // On error the grid stays dirty and is tried again on the next read.
                if ( this.m_copy_err( m_pDatumCalc ) == 0 ) // no error
                {
                    m_grid_dirty = false ; 
                }
            }
        }
        
        // set long local dms 
        private void m_set_long_dms( )
        {
            
            // ensure within range
            double lon = m_pDatumCalc.longitude ;
            // Removes whole turns. (short)(lon / 2pi) truncates toward zero, so 7.5 rad loses 1
            // turn and becomes 7.5 - 6.283 = 1.217 rad.
            if ( lon  > Math.PI || lon < -Math.PI )
                lon -= ( ( short ) ( lon * 0.15915494309189535 ) ) * ( 2 * Math.PI ) ;

            // Handles values that are less than a whole turn but still outside the range. For
            // example, 4.0 rad loses no turn above, then becomes 4.0 - 6.283 = -2.283 rad.
            if ( lon > Math.PI ) 
                lon -= 2 * Math.PI;
            else if ( lon < -Math.PI )
                lon += 2 * Math.PI;

            // The wrapped value is written back, so GetLongitudeRads returns it as well.
            m_pDatumCalc.longitude = lon ; // update changes

            double temp = lon * 57.29577951308232;
            if ( temp < 0 )
                temp = -temp;
            // The sign is dropped and shows only in the hemisphere. For example, -122.5° gives 122
            // degrees, 30 minutes and 0 seconds.
            m_long_degrees = ( short ) temp ;
            m_long_minutes = ( short ) ( (temp - m_long_degrees) * 60.0) ;
            m_long_seconds = temp * 3600.0 - m_long_degrees * 3600.0 - m_long_minutes * 60.0;
            // Adding half a millisecond and then truncating to thousandths rounds to the nearest
            // 0.001 s, so 2.2799 becomes 2.280.
            m_long_seconds += 0.0005 ;
            m_long_seconds = ( int ) ( m_long_seconds * 1000.0 ) * 0.001 ; // round to ms
            // Rounding can reach 60.000, which carries into minutes and then into degrees. For
            // example, 59.9996 s becomes 0.000 s plus one more minute.
            if ( m_long_seconds >= 60 )
            {
                m_long_seconds -= 60;
                m_long_minutes ++ ;
            }
            if ( m_long_minutes >= 60 )
            {
                m_long_minutes -= 60;
                m_long_degrees ++ ;
            }

        }
        
        // set lat local dms 
        private void m_set_lat_dms( )
        {
            
            double temp = m_pDatumCalc.latitude * 57.29577951308232 ;
            if ( temp < 0 )
                temp = -temp ;
            // The 5e-11 nudge makes a value such as 47.99999999999 truncate to 48. A tiny negative
            // remainder then truncates to 0 minutes.
            m_lat_degrees = ( short ) ( temp + 0.00000000005 );
            m_lat_minutes = ( short ) ( (temp-m_lat_degrees) * 60.0 + 0.00000000005) ;
            m_lat_seconds = temp * 3600.0 - m_lat_degrees * 3600.0 - m_lat_minutes * 60.0 ;
            // The same half-millisecond rounding and carries as for longitude.
            m_lat_seconds += 0.0005 ;
            m_lat_seconds = ( int ) ( m_lat_seconds * 1000.0 ) * 0.001 ; // round to ms
            if ( m_lat_seconds >= 60 )
            {
                m_lat_seconds -= 60 ;
                m_lat_minutes ++ ;
            }
            if ( m_lat_minutes >= 60 )
            {
                m_lat_minutes -= 60 ; 
                m_lat_degrees ++ ;
            }


        }
        
        
        // parse degrees string to deg,min,sec format
        private void m_parse_nmea_degrees( gtString nmea_str , ref short ret_degrees ,ref short ret_minutes , ref double ret_seconds )
        {

            double x ; 
            int i;
            short deg ;
            short min ;
            double sec ;
            
            deg = 0 ;
            min = 0 ;
            sec = 0 ;
            
            if ( nmea_str != null )
            {
                // Everything left of the last two integer digits is degrees. For example,
                // 12311.1178 splits into 123 and 11, and 0.1178 minutes is 7.068 seconds.
                x = nmea_str.ToDouble() ;
                i = ( int ) x;
                min = ( short ) ( i % 100 ) ;
                deg = ( short ) ( ( i-min ) / 100 );
                sec = ( x - i ) * 60 ;
            }
            
            ret_degrees = deg ;
            ret_minutes = min ;
            ret_seconds = sec ;
        }

        // check license key is valid
        private bool m_check_license()
        {
            // since license key is not dependent on datum or any grid state, license key can be fixed
            if ( !m_license_valid )
            {
                // A new licence object is made for each check. Its error is copied only on
                // failure, and it is released at once whatever the result.
                gtLicense license = new gtLicense() ;
                m_license_valid = license.LicenseKey( null );
                if (!m_license_valid)
                    m_copy_err( license );
                if ( license != null && license.Release() == 0 )
                    license.Destroy() ;
                
            }
            return m_license_valid ; 
        }

        
    }
}
